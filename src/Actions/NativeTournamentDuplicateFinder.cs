using ALDENO.DataProviders;
using ALDENO.DataProviders.Models;
using ALDENO.ExternalRatings.Models;

namespace ALDENO.Actions;

// Cross-path duplicate detection for imported RTTF tournament results.
//
// A native tournament is taken as a roster candidate only when enough RTTF ids are shared,
// the shared ids cover most of the smaller roster, and the two rosters are of comparable size.
// Among the accepted candidates, the one with the most shared ids wins; ties go to the smaller
// roster.
//
// A roster candidate can additionally be corroborated by game results (ConfirmByGames): imported
// games with both scores are matched one-to-one against distinct native games, and at least two
// matches are required.
internal static class NativeTournamentDuplicateFinder
{
    // Minimum share of the smaller roster that must consist of shared RttfIds.
    private const double MinRosterOverlap = 0.80;
    // Minimum ratio of the smaller roster size to the bigger roster size, so that a large
    // roster cannot reach a match by covering a much smaller one.
    private const double MinRosterSizeRatio = 0.60;
    // Minimum shared RttfIds before any overlap check applies (filters noise rows that
    // happen to share a single profile id).
    private const int MinSharedParticipants = 3;
    // Game-result corroboration: at least this many imported games must each match a distinct
    // native game for the roster match to be accepted.
    private const int RequiredGameMatches = 2;
    // Defensive floor on the RequiredGameMatches computation: even on a 1-game import file,
    // we still require at least 2 imported games to confirm (so a 1-game imported file
    // can never trivially confirm match via a single shared intersection game).
    private const int MinRequiredGameMatches = 2;

    public static NativeTournamentRoster? FindRosterCandidate(
        IReadOnlySet<int> importedRttfIds,
        IReadOnlyList<NativeTournamentRoster> candidates)
    {
        // An empty import has no overlap to measure.
        if (importedRttfIds.Count == 0)
        {
            return null;
        }

        NativeTournamentRoster? best = null;
        var bestShared = 0;
        var bestRosterSize = int.MaxValue;

        foreach (var candidate in candidates)
        {
            var roster = candidate.RttfUserIds;
            if (roster.Count == 0)
            {
                continue;
            }

            var shared = CountShared(importedRttfIds, roster);
            if (shared < MinSharedParticipants)
            {
                continue;
            }

            var minRoster = Math.Min(importedRttfIds.Count, roster.Count);
            var maxRoster = Math.Max(importedRttfIds.Count, roster.Count);

            // For example, 10 imported ids, a 12-id roster and 9 shared ids give 9/10 = 0.90
            // overlap and 10/12 ≈ 0.83 size ratio, so the candidate passes both checks.
            if ((double)shared / minRoster < MinRosterOverlap)
            {
                continue;
            }

            if ((double)minRoster / maxRoster < MinRosterSizeRatio)
            {
                continue;
            }

            // Ties on shared count keep the candidate with the smaller min(imported, roster). If
            // both rosters are larger than the import, that value is equal and the earlier
            // candidate stays.
            if (shared > bestShared || (shared == bestShared && minRoster < bestRosterSize))
            {
                best = candidate;
                bestShared = shared;
                bestRosterSize = minRoster;
            }
        }

        return best;
    }

    /// <summary>
    /// Game-result corroboration: each imported game with both scores claims at most one
    /// distinct native game with a matching score and slot-aware player pair; succeeds once
    /// the required number of matches is reached.
    /// </summary>
    public static bool ConfirmByGames(
        IEnumerable<RttfGame> importedGames,
        IReadOnlyList<GameModel> nativeGames)
    {
        // Games lacking either score are dropped here, and GamesMatch reads both scores without a
        // null check.
        var imported = importedGames.Where(g => g.Score1 is not null && g.Score2 is not null).ToList();
        if (imported.Count == 0 || nativeGames.Count == 0)
        {
            return false;
        }

        // With both constants at 2, this is 2 for any import size, so a one-game import never
        // confirms.
        var required = Math.Max(
            MinRequiredGameMatches,
            Math.Min(RequiredGameMatches, imported.Count));

        var nativeClaimed = new bool[nativeGames.Count];
        var matched = 0;

        foreach (var importedGame in imported)
        {
            for (var n = 0; n < nativeGames.Count; n++)
            {
                if (nativeClaimed[n])
                {
                    continue;
                }

                // First fit: an imported game takes the first unclaimed native game that matches.
                // A claimed game is never reassigned to a later imported game.
                if (GamesMatch(importedGame, nativeGames[n]))
                {
                    nativeClaimed[n] = true;
                    matched++;
                    break;
                }
            }

            // Returns as soon as enough matches are reached, so later imported games are not
            // examined.
            if (matched >= required)
            {
                return true;
            }
        }

        return false;
    }

    private static int CountShared(IReadOnlySet<int> a, IReadOnlySet<int> b)
    {
        // Iterating the smaller set keeps the number of lookups to its size.
        var small = a.Count <= b.Count ? a : b;
        var other = ReferenceEquals(small, a) ? b : a;
        var shared = 0;
        foreach (var id in small)
        {
            if (other.Contains(id))
            {
                shared++;
            }
        }

        return shared;
    }

    /// <summary>
    /// Slot-aware pair match: scores must agree in either order, and the imported players
    /// must fit the native anchor sides in one of the two orientations.
    /// </summary>
    private static bool GamesMatch(RttfGame imported, GameModel native)
    {
        if (!ScoresMatch(
                imported.Score1!.Value,
                imported.Score2!.Value,
                native.Score1,
                native.Score2))
        {
            return false;
        }

        var nativeSide1 = NativeSide(native.PlayerHand1);
        var nativeSide2 = NativeSide(native.PlayerHand2);

        return PairMatches(nativeSide1, nativeSide2, imported.Player1RttfId, imported.Player2RttfId)
            || PairMatches(nativeSide1, nativeSide2, imported.Player2RttfId, imported.Player1RttfId);
    }

    private static bool ScoresMatch(int importedScore1, int importedScore2, decimal nativeScore1, decimal nativeScore2)
    {
        // Scores may be listed in either order, and the comparison is done in decimal, so 3 equals
        // 3.0.
        return ((decimal)importedScore1 == nativeScore1 && (decimal)importedScore2 == nativeScore2)
            || ((decimal)importedScore1 == nativeScore2 && (decimal)importedScore2 == nativeScore1);
    }

    private static bool PairMatches(NativeSideKey side1, NativeSideKey side2, int rttfId1, int rttfId2)
    {
        // A side without a confirmed, non-guest RTTF profile matches any id, so at least one side
        // must be an anchor to pin the pair.
        if (!side1.IsAnchor && !side2.IsAnchor)
        {
            return false;
        }

        return SideMatches(side1, rttfId1) && SideMatches(side2, rttfId2);
    }

    private static bool SideMatches(NativeSideKey side, int rttfId)
    {
        return !side.IsAnchor || side.RttfId == rttfId;
    }

    private static NativeSideKey NativeSide(HandModel hand)
    {
        var player = hand.Player;
        var isAnchor = player.RttfUserId is not null && player.IsRttfProfileConfirmed && !player.IsTournamentGuest;
        // The 0 fallback is never compared, because a side without an RttfUserId is not an anchor.
        return new NativeSideKey(isAnchor, player.RttfUserId ?? 0);
    }

    private readonly record struct NativeSideKey(bool IsAnchor, int RttfId);
}
