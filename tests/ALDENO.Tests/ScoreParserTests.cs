/*
 * Tests ScoreParser.TryParseScoreValue on accepted and rejected score texts.
 */
using ALDENO.Commands.Parsers;
using Xunit;

namespace ALDENO.Tests;

public class ScoreParserTests
{
    /// <summary>
    /// Colon or space separated; fractional scores use a comma and need onlyInt false.
    /// </summary>
    [Theory]
    [InlineData("3:1", true, 3, 1)]
    [InlineData("3 1", true, 3, 1)]
    [InlineData("2,5:0,5", false, 2.5, 0.5)]
    public void Parses_valid_scores(string text, bool onlyInt, double expected1, double expected2)
    {
        Assert.True(ScoreParser.TryParseScoreValue(text, onlyInt, out var score1, out var score2));
        // InlineData can't hold decimals, so doubles are cast.
        Assert.Equal((decimal)expected1, score1);
        Assert.Equal((decimal)expected2, score2);
    }

    /// <summary>
    /// Every rejected text, null included, returns false and leaves both scores at zero.
    /// </summary>
    [Theory]
    [InlineData("2.3:1", false)]
    [InlineData("-1:3", true)]
    [InlineData("abc", true)]
    [InlineData("2.5:1", true)]
    [InlineData(null, true)]
    public void Rejects_invalid_scores_and_resets_both(string? text, bool onlyInt)
    {
        Assert.False(ScoreParser.TryParseScoreValue(text!, onlyInt, out var score1, out var score2));
        Assert.Equal(0, score1);
        Assert.Equal(0, score2);
    }
}
