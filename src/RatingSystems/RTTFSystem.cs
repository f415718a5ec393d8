/*
 * Computes two players' new stored ratings from one game result. Stored ratings are divided by 100
 * into an internal scale. There a delta is derived from the rating gap, from a band factor based
 * on the average rating and from a factor for the score margin. The delta, scaled back, is added
 * to the winner and half of it is taken from the loser. CalculateDelta and GetTournamentFactor are
 * virtual, so a derived system can swap the formula and keep the scale conversion and the win/loss
 * split.
 */
using System;

using ALDENO.Configuration;
using ALDENO.DataProviders.Models;


namespace ALDENO.RatingSystems;

public class RTTFSystem : IRatingSystem
{
    /// <summary>
    /// Floor on the internal scale; ToExternalRating turns it into 100 on the stored scale.
    /// </summary>
    private const int MIN_RATING = 1;
    private const bool _useRatingDifferenceRule = true;

    public void CalculateNewRating(HandModel player1, HandModel player2, decimal score1, decimal score2, out int newRating1, out int newRating2,
        bool isQualified = false, bool canIncreaseRating400 = true)
    {
        newRating1 = player1.Rating;
        newRating2 = player2.Rating;

        if (score1 == score2)
        {
            return; // can't recalculate ratings in case of a deuce
        }

        var rating1 = FromExternalRating(player1.Rating);
        var rating2 = FromExternalRating(player2.Rating);

        // Worked example, assuming the configured gap limit is at least 50: stored 35000 vs 30000
        // with a 3:1 win for player 1 gives internal 350 and 300, band factor 0.25, score factor
        // 1.0 and delta (100 - 50) / 10 * 0.25 = 1.25. Player 1 becomes 35125, and player 2 loses
        // the truncated 62.5 and ends at 29938.
        var delta = CalculateDelta(rating1, rating2, score1, score2);

        if (score1 > score2)
        {
            newRating1 = player1.Rating + ToExternalRating(delta);
            // The loser loses half of what the winner gains. The result is floored at MIN_RATING,
            // so a stored rating never drops below 100.
            newRating2 = Math.Max(player2.Rating - ToExternalRating(delta / 2), ToExternalRating(MIN_RATING));
        }
        else
        {
            newRating1 = Math.Max(player1.Rating - ToExternalRating(delta / 2), ToExternalRating(MIN_RATING));
            newRating2 = player2.Rating + ToExternalRating(delta);
        }
    }

    /// <summary>
    /// Multiplying by 100 and truncating drops fractions, so 0.625 becomes 62; FromExternalRating's
    /// integer division likewise drops the last two digits.
    /// </summary>
    private static int ToExternalRating(double rating) => (int)Math.Truncate(rating * 100);
    private static int FromExternalRating(int rating) => rating / 100;
    private static double NormalizeRating(double rating) => rating < MIN_RATING ? MIN_RATING : rating;

    /// <summary>
    /// Reorders the arguments so the private overload always receives the winner first; equal
    /// scores fall into the else branch, but CalculateNewRating returns before calling this.
    /// </summary>
    internal virtual double CalculateDelta(double rating1, double rating2, decimal score1, decimal score2)
    {
        var tournamentFactor = GetTournamentFactor(rating1, rating2);
        var scoreFactor = GetScoreFactor(score1, score2);

        if (score1 > score2)
        {
            return CalculateDelta(rating1, rating2, tournamentFactor, scoreFactor);
        }
        else
        {
            return CalculateDelta(rating2, rating1, tournamentFactor, scoreFactor);
        }
    }

    private static double CalculateDelta(double winnerRating, double loserRating, double tournamentFactor, double scoreFactor)
    {
        // A winner leading by more than the configured gap gets a zero delta, so neither rating
        // changes.
        if (winnerRating - loserRating > AldenoConfiguration.RttfPlayersDifference)
        {
            return 0.0;
        }

        return (100.0 - (winnerRating - loserRating)) / 10.0 * tournamentFactor * scoreFactor;
    }

    private static double GetScoreFactor(decimal score1, decimal score2)
    {
        // Margins up to 1 give 0.8, up to 2 give 1.0 and wider ones 1.2; the absolute value makes
        // the order of the scores irrelevant.
        var scoreDiff = Math.Abs(score1 - score2);
        if (scoreDiff <= 1)
        {
            return 0.8;
        }
        if (scoreDiff <= 2)
        {
            return 1.0;
        }

        return 1.2;
    }

    internal virtual double GetTournamentFactor(double rating1, double rating2)
    {
        // Bands run from 0.2 below an average of 250 up to 0.4 at 550 and above, rising 0.05 per
        // 100 points.
        var avgRating = (rating1 + rating2) / 2.0;

        if (avgRating < 250.0)
        {
            return 0.2;
        }
        if (avgRating < 350)
        {
            return 0.25;
        }
        if (avgRating < 450.0)
        {
            return 0.3;
        }
        if (avgRating < 550.0)
        {
            return 0.35;
        }

        return 0.4;
    }

    
}
