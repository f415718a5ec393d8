namespace ALDENO.Helpers;

/// <summary>
/// The chance of winning a game, as the usual rating formula puts it, and<br/>
/// through <see cref="PercentLabel"/> that chance for showing.<br/>
/// </summary>
public static class WinChance
{
    /// <summary>
    /// The chance that a player rated <paramref name="myRating"/> beats one rated<br/>
    /// <paramref name="theirRating"/>.<br/>
    /// </summary>
    /// <param name="myRating">One player's rating.</param>
    /// <param name="theirRating">The other's.</param>
    /// <returns>The chance, between nought and one.</returns>
    public static double Probability(int myRating, int theirRating)
    {
        // A gap of 400 points gives ten-to-one odds: 1600 against 2000 is 1 / (1 + 10) ≈ 0.091,
        // and equal ratings give 0.5.
        return 1 / (1 + Math.Pow(10, (theirRating - myRating) / 400.0));
    }

    /// <summary>
    /// A chance as a rounded percentage to show; a chance that is above nought but<br/>
    /// too small to round to one percent reads <c>&lt;1%</c>.<br/>
    /// </summary>
    public static string PercentLabel(double probability)
    {
        // Below 0.005 the rounding would show 0%, which would read as no chance at all; exactly
        // nought still shows 0%.
        return probability > 0 && probability < 0.005
            ? "<1%"
            : $"{Math.Round(probability * 100)}%";
    }
}
