/*
 * Builds the Telegram inline keyboard for paged lists: one row of first, previous, next and last
 * arrows, and one row of at most eight page numbers around the current page. Each button's
 * callback data is the given link, an underscore and the target page number. A separate helper
 * adds the translation's pagination text, formatted with the current and total page counts, to a
 * message that spans more than one page.
 */
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Translations;

namespace ALDENO.Pagination;

public static class Pager
{
    /// <summary>
    /// Limits the numbered row; half of it, four, is how far the window starts before the current
    /// page.
    /// </summary>
    private const int MAX_BUTTONS_PER_LINE = 8;

    private const string PAGE_TEMPLATE = "{0}";
    /// <summary>
    /// Marks the current page, so page 3 shows as [ 3 ].
    /// </summary>
    private const string CURRENT_PAGE_TEMPLATE = "[ {0} ]";

    private const string FIRST_PAGE_TEMPLATE = "<<";
    private const string LAST_PAGE_TEMPLATE = ">>";

    private const string PREVIOUS_PAGE_TEMPLATE = "<";
    private const string NEXT_PAGE_TEMPLATE = ">";

    /// <summary>
    /// Returns null only when both rows are empty, so no keyboard is attached at all.
    /// </summary>
    public static InlineKeyboardMarkup? CreatePagination(this PageInfo pageInfo, string link)
    {
        var navigationButtons = GetNavigationButtons(pageInfo, link);
        var pageButtons = GetPagesButtons(pageInfo, link);

        if (navigationButtons.Count == 0 && pageButtons.Count == 0)
        {
            return null;
        }

        return new InlineKeyboardMarkup(new List<IEnumerable<InlineKeyboardButton>> { navigationButtons, pageButtons });
    }

    public static string AppendNavigationInfo(TranslationBase translation, string text, PageInfo pageInfo)
    {
        // Lists of one page get no text added. The text uses CurrentPage as stored, not the
        // normalized value that the buttons use.
        if (pageInfo.TotalPages > 1)
        {
            text += string.Format(translation.Pagination, pageInfo.CurrentPage, pageInfo.TotalPages);
        }
        return text;
    }

    private static List<InlineKeyboardButton> GetNavigationButtons(PageInfo pageInfo, string link)
    {
        var buttons = new List<InlineKeyboardButton>();
        // The first two arrows appear only after page 1 and the last two only before the last
        // page, so page 1 of 5 shows only > and >>.
        var currentPage = pageInfo.CurrentPageNormalized;

        if (currentPage > 1)
        {
            buttons.Add(InlineKeyboardButton.WithCallbackData(FIRST_PAGE_TEMPLATE, GetPagedLink(link, 1)));
            buttons.Add(InlineKeyboardButton.WithCallbackData(PREVIOUS_PAGE_TEMPLATE, GetPagedLink(link, currentPage - 1)));
        }

        if (currentPage < pageInfo.TotalPages)
        {
            buttons.Add(InlineKeyboardButton.WithCallbackData(NEXT_PAGE_TEMPLATE, GetPagedLink(link, currentPage + 1)));
            buttons.Add(InlineKeyboardButton.WithCallbackData(LAST_PAGE_TEMPLATE, GetPagedLink(link, pageInfo.TotalPages)));
        }

        return buttons;
    }

    private static List<InlineKeyboardButton> GetPagesButtons(PageInfo pageInfo, string link)
    {
        var buttons = new List<InlineKeyboardButton>();

        // With one page or none, the numbered row stays empty.
        if (pageInfo.TotalPages <= 1)
        {
            return buttons;
        }

        var currentPage = pageInfo.CurrentPageNormalized;

        // Starts four pages before the current one, shifts the window left if it would run past
        // the last page, then clamps it to page 1. With 20 pages, page 10 gives 6..13, page 19
        // gives 13..20 and page 2 gives 1..8.
        var firstPage = currentPage - MAX_BUTTONS_PER_LINE / 2;
        firstPage = firstPage + MAX_BUTTONS_PER_LINE > pageInfo.TotalPages ? pageInfo.TotalPages - MAX_BUTTONS_PER_LINE + 1 : firstPage;
        firstPage = firstPage < 1 ? 1 : firstPage;

        var lastPage = firstPage + MAX_BUTTONS_PER_LINE - 1;
        // With fewer than eight pages the row ends at the last page, so 3 pages show 1..3.
        lastPage = lastPage > pageInfo.TotalPages ? pageInfo.TotalPages : lastPage;

        for (int i = firstPage; i <= lastPage; i++)
        {
            var text = i == currentPage ? string.Format(CURRENT_PAGE_TEMPLATE, i) : string.Format(PAGE_TEMPLATE, i);
            buttons.Add(InlineKeyboardButton.WithCallbackData(text, GetPagedLink(link, i)));
        }

        return buttons;
    }

    private static string GetPagedLink(string link, int page)
    {
        // Page 3 with the link "list" becomes "list_3".
        return $"{link}_{page}";
    }
}
