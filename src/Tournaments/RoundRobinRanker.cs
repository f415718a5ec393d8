/*
 * Ranks round-robin participants by total points, highest first, and breaks ties with a mini-table
 * built only from matches played between the tied ids. Within a tie, ids are ordered by mini-table
 * points, then by sets-won to sets-lost ratio, then by ordinal name. A subgroup still level on
 * points and ratio is resolved again from its own mutual matches when it is smaller than the whole
 * tie; otherwise it keeps name order. Walkovers count with a fixed set score, which
 * ParseWalkoverScore can read from "win:loss" text.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Tournaments;

internal static class RoundRobinRanker
{
    internal sealed class MiniStats
    {
        public int Points { get; set; }
        public int SetsWon { get; set; }
        public int SetsLost { get; set; }
    }

    public static List<int> RankTiedSet(
        IReadOnlyCollection<int> ids,
        IReadOnlyDictionary<int, int> totalPoints,
        IReadOnlyList<TournamentMatchModel> matches,
        int woWinner,
        int woLoser,
        Func<int, string> nameOf)
    {
        var result = new List<int>(ids.Count);

        // Ids missing from totalPoints are grouped as having 0 points.
        foreach (var group in ids.GroupBy(id => totalPoints.TryGetValue(id, out var p) ? p : 0)
            .OrderByDescending(g => g.Key))
        {
            var set = group.ToList();
            if (set.Count == 1)
            {
                result.Add(set[0]);
                continue;
            }
            result.AddRange(ResolveTie(set, matches, woWinner, woLoser, nameOf));
        }

        return result;
    }

    private static List<int> ResolveTie(
        List<int> tied,
        IReadOnlyList<TournamentMatchModel> matches,
        int woWinner,
        int woLoser,
        Func<int, string> nameOf)
    {
        var stats = BuildMiniTable(tied, matches, woWinner, woLoser);

        var sorted = new List<int>(tied);
        // The comparer uses b before a, so higher points and higher ratios come first; the name
        // comparison makes the final order deterministic.
        sorted.Sort((a, b) =>
        {
            var c = stats[b].Points.CompareTo(stats[a].Points);
            if (c != 0) return c;
            c = CompareSetsRatio(stats[b], stats[a]);
            if (c != 0) return c;
            return string.CompareOrdinal(nameOf(a), nameOf(b));
        });

        var result = new List<int>(tied.Count);
        for (var i = 0; i < sorted.Count;)
        {
            var j = i + 1;
            while (j < sorted.Count &&
                   stats[sorted[j]].Points == stats[sorted[i]].Points &&
                   CompareSetsRatio(stats[sorted[i]], stats[sorted[j]]) == 0)
            {
                j++;
            }

            // Recursion happens only on a strictly smaller subgroup, so it terminates; a subgroup
            // as large as the whole tie would recurse forever, so it stays in name order instead.
            var groupSize = j - i;
            if (groupSize == 1)
            {
                result.Add(sorted[i]);
            }
            else if (groupSize < tied.Count)
            {
                var subTied = sorted.GetRange(i, groupSize);
                result.AddRange(ResolveTie(subTied, matches, woWinner, woLoser, nameOf));
            }
            else
            {
                result.AddRange(sorted.GetRange(i, groupSize));
            }

            i = j;
        }

        return result;
    }

    private static Dictionary<int, MiniStats> BuildMiniTable(
        IReadOnlyCollection<int> tied,
        IReadOnlyList<TournamentMatchModel> matches,
        int woWinner,
        int woLoser)
    {
        // A hash set gives constant-time membership checks for each match scanned.
        var tset = tied as HashSet<int> ?? new HashSet<int>(tied);

        var stats = tied.ToDictionary(id => id, _ => new MiniStats());

        foreach (var match in matches)
        {
            if (match.Participant1Id is not { } p1) continue;
            if (match.Participant2Id is not { } p2) continue;
            if (!tset.Contains(p1) || !tset.Contains(p2)) continue;

            // The walkover winner gets 2 points and woWinner:woLoser sets, and the loser gets the
            // mirrored sets and no points; with 11:0 the winner gains 11 won and 0 lost.
            if (match.Status == TournamentMatchStatus.Walkover)
            {
                if (match.WalkoverWinnerId is not { } winner) continue;
                var loser = winner == p1 ? p2 : p1;

                var w = stats[winner];
                w.Points += 2;
                w.SetsWon += woWinner;
                w.SetsLost += woLoser;

                var l = stats[loser];
                l.SetsWon += woLoser;
                l.SetsLost += woWinner;
                continue;
            }

            if (match.Status != TournamentMatchStatus.Completed) continue;
            if (match.Score1 is not { } s1d || match.Score2 is not { } s2d) continue;
            // The scores are cast to int, so any fractional part is dropped.
            var s1 = (int)s1d;
            var s2 = (int)s2d;

            stats[p1].SetsWon += s1;
            stats[p1].SetsLost += s2;
            stats[p2].SetsWon += s2;
            stats[p2].SetsLost += s1;

            // A win is worth 2 points and equal scores give each side 1.
            if (s1 > s2) stats[p1].Points += 2;
            else if (s2 > s1) stats[p2].Points += 2;
            else
            {
                stats[p1].Points += 1;
                stats[p2].Points += 1;
            }
        }

        return stats;
    }

    /// <summary>
    /// Compares won/lost ratios by cross-multiplying in long, avoiding both division and overflow;
    /// for example, 6/3 against 4/2 gives 12 against 12, so they are equal.
    /// </summary>
    public static int CompareSetsRatio(MiniStats x, MiniStats y)
    {
        long xw = x.SetsWon, xl = x.SetsLost;
        long yw = y.SetsWon, yl = y.SetsLost;

        if (xl == 0 && yl == 0) return xw.CompareTo(yw);

        // A side with no sets lost but some won ranks above any finite ratio; 0/0 ranks below an
        // opponent with wins and ties otherwise.
        if (xl == 0)
        {
            if (xw > 0) return 1;
            return yw > 0 ? -1 : 0;
        }
        if (yl == 0)
        {
            if (yw > 0) return -1;
            return xw > 0 ? 1 : 0;
        }

        return (xw * yl).CompareTo(yw * xl);
    }

    /// <summary>
    /// Input that is not two integers separated by one colon, such as "11-0", falls back to (11,
    /// 0).
    /// </summary>
    public static (int win, int loss) ParseWalkoverScore(string walkoverScore)
    {
        var parts = walkoverScore.Split(':');
        if (parts.Length == 2 && int.TryParse(parts[0], out var win) && int.TryParse(parts[1], out var loss))
            return (win, loss);
        return (11, 0);
    }
}
