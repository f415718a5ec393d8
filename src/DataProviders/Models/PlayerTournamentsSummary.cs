/*
 * Condenses a player's list of tournament entries into one immutable set of totals, medal counts,
 * best placing and summed rating change.
 */
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

public sealed record PlayerTournamentsSummary(
    int Total,
    int External,
    int Weak,
    int Live,
    int Gold,
    int Silver,
    int Bronze,
    int? Best,
    int Delta)
{
    public bool IsEmpty => Total == 0;
    public int Top3 => Gold + Silver + Bronze;

    public static PlayerTournamentsSummary From(IReadOnlyList<PlayerTournamentEntry> list)
    {
        // Only ranked entries feed the medal counts and best placing. For ranks 1, 3, null and 1,
        // gold is 2, bronze is 1 and best is 1.
        List<int> ranked = [.. list.Where(e => e.Rank.HasValue).Select(e => e.Rank!.Value)];
        int total = list.Count;
        int external = list.Count(e => e.IsExternal);
        int weak = list.Count(e => e.Axis == HandType.Weak);
        int live = list.Count(e => e.IsLive);
        int gold = ranked.Count(r => r == 1);
        int silver = ranked.Count(r => r == 2);
        int bronze = ranked.Count(r => r == 3);
        // With no ranked entries, best is null because Min on an empty list would throw.
        int? best = ranked.Count > 0 ? ranked.Min() : null;
        // Entries with a null RatingDelta add zero to the total.
        return new PlayerTournamentsSummary(total, external, weak, live, gold, silver, bronze, best, list.Sum(e => e.RatingDelta ?? 0));
    }
}
