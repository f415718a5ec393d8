using System;
using ALDENO.Configuration;
using ALDENO.DataProviders.Models;

namespace ALDENO.RatingSystems;

/// <summary>
/// Updates two players' ratings by applying the Elo expected-score formula once for each block of
/// games in the match.
/// </summary>
public class EloSystem : IRatingSystem
{
    private const int MIN_RATING = 1;

    /// <summary>
    /// Used for calculating single game and 25-point gaming system
    /// </summary>
    private readonly int _divider;

    /// <summary>
    /// Initializes a new instance of the <see cref="EloSystem"/> class.
    /// </summary>
    /// <param name="gamesDivider">Game divider.</param>
    public EloSystem (int gamesDivider)
    {
        // The divider sets how many games make one rating step, and it must be greater than zero.
        _divider = gamesDivider;
    }

    public void CalculateNewRating(HandModel player1, HandModel player2, decimal score1, decimal score2, out int newRating1, out int newRating2, bool isQualified = false, bool canIncreaseRating400 = true)
    {
        CalculateByConvergence(player1, player2, score1, score2, out newRating1, out newRating2, isQualified, canIncreaseRating400);
    }

    /// <summary>
    /// Calculates rating for individual games in the match and the last game.
    /// </summary>
    /// <param name="player1">First player data.</param>
    /// <param name="player2">Second player data.</param>
    /// <param name="score1">Number of wins by first player.</param>
    /// <param name="score2">Number of wins by second player.</param>
    /// <param name="newRating1">Calculated rating for first player.</param>
    /// <param name="newRating2">Calculated reating for second player.</param>
    internal void CalculateByConvergence (HandModel player1, HandModel player2, decimal score1,
         decimal score2, out int newRating1, out int newRating2, bool isQualified, bool canIncreaseRating400)
    {
        var rating1 = (decimal) player1.Rating;
        var rating2 = (decimal) player2.Rating;

        // Hack
        bool firstCalculation = false;

        // In this loop firstCalculation is always false, so the capped delta is used only when the
        // uncapped one is negative.
        int gamesSoFar = _divider;

        // Calculate for each individual game in the match
        while (gamesSoFar <= score1 + score2)
        {
            CalculateNewRatingPerSingleGame(rating1, rating2, player1.Games, player2.Games, score1, score2, out var delta1, out var delta2, isQualified, firstCalculation, canIncreaseRating400);
            firstCalculation = false;

            rating1 = GetNormalizedRating(rating1, delta1);
            rating2 = GetNormalizedRating(rating2, delta2);
            gamesSoFar += _divider;
        }

        // Calculate for last game in the match
        var multiplier = ((decimal) _divider - (gamesSoFar - ( score1 + score2 ))) / _divider;
        // If scores mismatch - process the last game, otherwise skip it
        if (decimal.Zero < multiplier && multiplier < decimal.One)
        {
            CalculateNewRatingPerSingleGame(rating1, rating2, player1.Games, player2.Games, score1, score2, out var delta1, out var delta2, isQualified, firstCalculation, canIncreaseRating400);
            rating1 = GetNormalizedRating(rating1, delta1, multiplier);
            rating2 = GetNormalizedRating(rating2, delta2, multiplier);
        }

        // Ratings are kept as decimal values throughout and rounded only once at the end, with
        // halves rounded away from zero.
        newRating1 = (int) Math.Round(rating1, MidpointRounding.AwayFromZero);
        newRating2 = (int) Math.Round(rating2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Calculates normalized player rating.
    /// </summary>
    /// <returns>Normalized player rating.</returns>
    /// <param name="rating">Unnormalized player rating.</param>
    /// <param name="delta">Calculation correction.</param>
    /// <param name="multiplier">Optional multiplier.</param>
    private static decimal GetNormalizedRating (decimal rating, decimal delta, decimal multiplier = 1m)
    {
        // The rating is never allowed to fall below 1.
        var result = rating + delta * multiplier;
        if (result < MIN_RATING)
            result = MIN_RATING;

        return result;
    }

    /// <summary>
    /// Calculates rating corrections for single game in the match.
    /// </summary>
    /// <param name="rating1">First player rating.</param>
    /// <param name="rating2">Second player rating.</param>
    /// <param name="games1">Number of games played so far by the first player.</param>
    /// <param name="games2">Number of games played so far by the second player.</param>
    /// <param name="score1">Number of wins by first player in the match.</param>
    /// <param name="score2">Number of wins by second player in the match.</param>
    /// <param name="delta1">Calculated reliable discount for first player.</param>
    /// <param name="delta2">Calculated reliable discount for second player.</param>
    /// <param name="firstCalculation">correction applyed on first calculation</param>
    /// <param name="canIncreaseRating400">allow the rating increase from games with higher difference of rating than 400</param>
    internal static void CalculateNewRatingPerSingleGame(decimal rating1, decimal rating2, int games1, int games2,
        decimal score1, decimal score2, out decimal delta1, out decimal delta2, bool isQualified, bool firstCalculation, bool canIncreaseRating400)
    {
        // When the player leads by more than 400, a loss is recomputed with the gap capped at 400.
        // This limits how much the stronger player loses.
        bool applyRule400 = rating1 - rating2 > 400;
        delta1 = CalculateDelta(rating1, rating2, score1, score2, GetPlayerFactor(rating1, games1, isQualified), firstCalculation && applyRule400);
        if (!firstCalculation && applyRule400 && delta1 < decimal.Zero)
            delta1 = CalculateDelta(rating1, rating2, score1, score2, GetPlayerFactor(rating1, games1, isQualified), true);

        // When canIncreaseRating400 is false, a player who leads by more than 400 can still lose
        // points but never gains any.
        if (applyRule400 && !canIncreaseRating400 && delta1 > decimal.Zero)
            delta1 = decimal.Zero;

        applyRule400 = rating2 - rating1 > 400;
        delta2 = CalculateDelta(rating2, rating1, score2, score1, GetPlayerFactor(rating2, games2, isQualified), firstCalculation && applyRule400);
        if (!firstCalculation && applyRule400 && delta2 < decimal.Zero)
            delta2 = CalculateDelta(rating2, rating1, score2, score1, GetPlayerFactor(rating2, games2, isQualified), true);

        if (applyRule400 && !canIncreaseRating400 && delta2 > decimal.Zero)
            delta2 = decimal.Zero;
    }

    /// <summary>
    /// Calculates corrections for single game in the match.
    /// </summary>
    /// <param name="rating1">First player rating.</param>
    /// <param name="rating2">Second player rating.</param>
    /// <param name="score1">Number of wins by first player in the match.</param>
    /// <param name="score2">Number of wins by second player in the match.</param>
    /// <param name="k">Game weight for 1 win.</param>
    /// <param name="applyRule400">The  correction applyRule400.</param>
    /// <returns>Calculated reliable discount.</returns>
    static decimal CalculateDelta(decimal rating1, decimal rating2, decimal score1, decimal score2, int k, bool applyRule400)
    {
        // A match with no games produces no change, and this check prevents division by zero in
        // GetGameResult.
        if (score1 == decimal.Zero && score2 == decimal.Zero)
            return 0m;
        // This is the expected score. For example, when the opponent is rated 400 higher, it is 1
        // / (1 + 10) ≈ 0.09.
        decimal expectedScore = decimal.One / (decimal.One + (decimal)Math.Pow(10f, (double)GetRatingDelta(rating1, rating2, applyRule400) / 400f));
        decimal actualScore = GetGameResult(score1, score2);
        return (decimal)k * (actualScore - expectedScore);
    }

    private static decimal GetRatingDelta(decimal rating1, decimal rating2, bool applyRule400)
    {
        decimal result = rating2 - rating1;
        if (applyRule400 && Math.Abs(result) > 400)
            result = result > 0 ? 400 : -400;
        return result;
    }

    /// <summary>
    /// Gets a weighted value of the game.
    /// </summary>
    /// <returns>Weigh of the game.</returns>
    /// <param name="score1">Number of wins by first player in the match.</param>
    /// <param name="score2">Number of wins by second player in the match.</param>
    static decimal GetGameResult(decimal score1, decimal score2)
    {
        // This is the share of games won, for example 3 / (3 + 2) = 0.6.
        return score1 / (score1 + score2);
    }

    /// <summary>
    /// Gets the player factor depending on the amount of players games played
    /// </summary>
    /// <param name="rating">Player rating.</param>
    /// <param name="games">Games.</param>
    /// <param name="isQualified">Is qualified tournament.</param>
    /// <returns></returns>
    internal static int GetPlayerFactor (decimal rating, int games, bool isQualified)
    {
        // In a qualifying event, the configured coefficient replaces every other factor.
        if (isQualified)
            return AldenoConfiguration.EloQualificationCoefficient;

        // Players with fewer than 30 games get the largest factor, so their rating settles
        // quickly. After that, only ratings above 2400 use 10.
        if (games < 30)
            return 40;

        if (rating > 2400m)
            return 10;

        return 20;
    }
}
