/*
 * A variant of the RTTF calculation that keeps its stored-scale conversion and win/loss split but
 * drops the score factor and the gap limit, and takes the tournament factor from the average
 * rating.
 */
using System;

using ALDENO.Configuration;
using ALDENO.DataProviders.Models;

namespace ALDENO.RatingSystems;

/// <summary>
/// Japan
/// https://news.livedoor.com/article/detail/5006002/
/// </summary>
public class TTWSystem : RTTFSystem, IRatingSystem
{
    internal override double CalculateDelta(double rating1, double rating2, decimal score1, decimal score2)
    {
        double tournamentFactor = this.GetTournamentFactor(rating1, rating2);

        if (score1 > score2)
        {
            return (100.0 - (rating1 - rating2)) / 10.0 * tournamentFactor;
        }
        else
        {
            return (100.0 - (rating2 - rating1)) / 10.0 * tournamentFactor;
        }
    }

    internal override double GetTournamentFactor(double rating1, double rating2)
    {
        // Ratings 350 and 300 average 325, giving 0.1625, which rounds to 0.2.
        return Math.Round((rating1 + rating2) / 2.0 / 2000.0, 1, MidpointRounding.AwayFromZero);
    }
}
