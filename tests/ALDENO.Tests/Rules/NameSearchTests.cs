/*
 * Checks that a name query is also searched in its other script, and that transliteration maps
 * both spellings of a name to one value.
 */
using ALDENO.Extensions;
using ALDENO.Helpers;
using Xunit;

namespace ALDENO.Tests.Rules;

public class NameSearchTests
{
    [Theory]
    [InlineData("Ivanov", "<Иванов*")]
    [InlineData("Щукин", "<Shchukin*")]
    public void A_name_is_also_searched_in_the_other_script(string query, string variant)
    {
        // The pattern is split on spaces. The query appears as a '>' token and its other-script
        // variant as a '<' token, both ending in '*'.
        var tokens = Helper.CreateMultilanguageSearchPattern(query).Split(' ');

        Assert.Contains(">" + query + "*", tokens);
        Assert.Contains(variant, tokens);
    }

    [Fact]
    public void Names_in_either_script_clash()
    {
        Assert.Equal("Иванов".Transliterate(), "Ivanov".Transliterate());
    }
}
