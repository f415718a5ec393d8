/*
 * Turns a numeric rating into a localized rank label. A threshold table maps the rating to the
 * highest rank it reaches, and a describer function then reads that rank's text from a translation
 * object. Callers may pass their own table and describer, or leave either null to get the
 * defaults.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ALDENO.Translations;

namespace ALDENO.Services;

public class RankMapper {
    public static string GetRatingDescription(int rating, TranslationBase translation, Dictionary<Rank, int> ranks = null, Func<Rank, TranslationBase, string> getRankDescription = null) {
        if (ranks == null) {
            ranks = DefaultRanks;
        }

        if (getRankDescription == null) {
            getRankDescription = DefaultRankDescription;
        }

        var rank = GetRank(rating, ranks);
        return getRankDescription(rank, translation);
    }

    public static Rank GetRank(int rating, Dictionary<Rank, int> ranks) {
        // Keeps thresholds at or below the rating and takes the largest. For example, 1550 keeps 0
        // through 1400 and yields Grade3. A rating below every threshold leaves nothing, and MaxBy
        // then throws.
        return ranks.Where(r => r.Value <= rating).MaxBy(r => r.Value).Key;
    }

    /// <summary>
    /// Each access builds a new dictionary, so a caller that edits the returned table leaves later
    /// defaults untouched.
    /// </summary>
    public static Dictionary<Rank, int> DefaultRanks => new() {
        { Rank.Beginner, 0 },
        { Rank.Grade5, 1000 },
        { Rank.Grade4, 1200 },
        { Rank.Grade3, 1400 },
        { Rank.Grade2, 1600 },
        { Rank.Grade1, 1800 },
        { Rank.MasterCandidate, 2000 },
        { Rank.Master, 2250 },
        { Rank.InternationalMaster, 2500 }
    };

    internal static string DefaultRankDescription(Rank rank, TranslationBase translation) {
        // Any rank value without a case here throws.
        return rank switch {
            Rank.Beginner => translation.Rank_Beginner,
            Rank.Grade5 => translation.Rank_Grade5,
            Rank.Grade4 => translation.Rank_Grade4,
            Rank.Grade3 => translation.Rank_Grade3,
            Rank.Grade2 => translation.Rank_Grade2,
            Rank.Grade1 => translation.Rank_Grade1,
            Rank.MasterCandidate => translation.Rank_MasterCandidate,
            Rank.Master => translation.Rank_Master,
            Rank.InternationalMaster => translation.Rank_InternationalMaster,
            _ => throw new NotImplementedException()
        };
    }
}
