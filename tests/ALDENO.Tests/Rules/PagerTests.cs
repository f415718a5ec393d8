/*
 * Checks the paging keyboard that PageInfo builds: a row of arrows and a row of page numbers, each
 * callback being the prefix, '_' and a page number.
 */
using ALDENO.Pagination;
using Xunit;

namespace ALDENO.Tests.Rules;

public class PagerTests
{
    [Fact]
    public void A_middle_page_gets_arrows_and_numbered_buttons_with_the_page_in_the_callback()
    {
        // 25 items at 10 per page make 3 pages. On page 2 the arrows lead to pages 1 and 3, and
        // the current number is shown as '[ 2 ]'.
        var markup = new PageInfo { CurrentPage = 2, PageSize = 10, TotalItems = 25 }.CreatePagination("getHistory_5");

        var rows = markup!.InlineKeyboard.Select(r => r.Select(b => (b.Text, b.CallbackData)).ToList()).ToList();
        Assert.Equal([("<<", "getHistory_5_1"), ("<", "getHistory_5_1"), (">", "getHistory_5_3"), (">>", "getHistory_5_3")], rows[0]);
        Assert.Equal([("1", "getHistory_5_1"), ("[ 2 ]", "getHistory_5_2"), ("3", "getHistory_5_3")], rows[1]);
    }

    [Fact]
    public void A_single_page_has_no_keyboard()
    {
        // Ten items fit on one page, so null comes back instead of a keyboard.
        Assert.Null(new PageInfo { PageSize = 10, TotalItems = 10 }.CreatePagination("getHistory_5"));
    }
}
