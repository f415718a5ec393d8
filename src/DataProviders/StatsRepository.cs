/*
 * Builds per-player statistics from the Players, Hands and Games tables and looks up players whose
 * country is still to be computed. It also writes computed country codes back in batches and reads
 * and upserts stats snapshots keyed by kind and range. GetPlayerStatsProjectionAsync issues
 * several independent queries and joins their results in memory by player id. The private helpers
 * AggregateGamesAsync, Merge and GetQualifiedDatesAsync feed that join. Every public method opens
 * its own context through GetContext and disposes it before returning, so no tracked entities
 * carry over between calls.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.DataProviders.Statistics;

namespace ALDENO.DataProviders;

internal class StatsRepository : SqlServicesBase, IStatsRepository
{
    public StatsRepository(ILoggerFactory loggerFactory, string connectionString, TimeProvider timeProvider)
        : base(loggerFactory, connectionString, timeProvider)
    {
    }

    /// <summary>
    /// Returns one projection per eligible player, in the order the player query returns them. Game
    /// facts that come from other queries default to null or false when a player has none.
    /// </summary>
    public async Task<IReadOnlyList<PlayerStatsProjection>> GetPlayerStatsProjectionAsync(CancellationToken cancellationToken = default)
    {
        using var context = GetContext();

        // External and tournament-guest players are excluded, as is any player whose email appears
        // in AccountRemovals. Players with a null email are kept, since no removal row can match
        // them.
        var players = await context.Players
            .Where(p => !p.IsExternal && !p.IsTournamentGuest)
            .Where(p => p.Email == null || !context.AccountRemovals.Any(r => r.Email == p.Email))
            .Select(p => new
            {
                p.Id,
                p.CreatedAt,
                p.ComputedCountryCode,
                p.Email,
                p.LastTokenDate,
                p.IsPMAllowed
            })
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        // Any player with at least one hand row counts as engaged, whether or not that player has
        // any games.
        var playerIdsWithHands = await context.Hands
            .Select(h => h.PlayerId)
            .Distinct()
            .ToListAsync(cancellationToken);
        var playersWithHands = playerIdsWithHands.ToHashSet();

        // A game refers to its players through PlayerHand1 and PlayerHand2, so each side is
        // aggregated separately. A player found on both sides is combined by Merge.
        var handOne = await AggregateGamesAsync(context, hand1: true, cancellationToken);
        var handTwo = await AggregateGamesAsync(context, hand1: false, cancellationToken);

        // This capacity is the upper bound, reached only when no player appears in both side
        // lists.
        var agg = new Dictionary<int, GameAgg>(handOne.Count + handTwo.Count);
        Merge(agg, handOne);
        Merge(agg, handTwo);

        var qualifiedDates = await GetQualifiedDatesAsync(context, cancellationToken);

        var result = new List<PlayerStatsProjection>(players.Count);
        foreach (var p in players)
        {
            // g stays null for a player with no IsValuable game; the null-conditionals below then
            // yield null dates and false flags.
            agg.TryGetValue(p.Id, out var g);
            var qualifiedAt = qualifiedDates.TryGetValue(p.Id, out var d) ? (DateTime?)d : null;
            var isEngaged = playersWithHands.Contains(p.Id) || p.LastTokenDate.HasValue || p.IsPMAllowed;

            // QualifiedAt is reported only for players that have an aggregated game entry, even
            // when a qualified date was found for them.
            result.Add(new PlayerStatsProjection
            {
                CreatedAt = p.CreatedAt,
                FirstPlayedAt = g?.FirstPlayedAt,
                IsEngaged = isEngaged,
                CountryCode = p.ComputedCountryCode,
                QualifiedAt = g != null ? qualifiedAt : null,
                HasTournamentGame = g?.HasTournament ?? false,
                HasPersonalGame = g?.HasPersonal ?? false
            });
        }

        return result;
    }

    /// <summary>
    /// Per-player accumulator filled by Merge from both hand sides.
    /// </summary>
    private sealed class GameAgg
    {
        /// <summary>
        /// Starting at MaxValue makes the first merged date always smaller, so it replaces this
        /// placeholder.
        /// </summary>
        public DateTime FirstPlayedAt { get; set; } = DateTime.MaxValue;
        public bool HasTournament { get; set; }
        public bool HasPersonal { get; set; }
    }

    /// <summary>
    /// Keeps the earliest date and ORs the flags. For example, a side-1 row (day 9, tour, not
    /// personal) and a side-2 row (day 4, not tour, personal) give day 4 with both flags true.
    /// </summary>
    private static void Merge(Dictionary<int, GameAgg> into, IEnumerable<(int PlayerId, DateTime First, bool HasTour, bool HasPers)> rows)
    {
        foreach (var r in rows)
        {
            if (!into.TryGetValue(r.PlayerId, out var g))
            {
                g = new GameAgg();
                into[r.PlayerId] = g;
            }
            if (r.First < g.FirstPlayedAt) g.FirstPlayedAt = r.First;
            g.HasTournament |= r.HasTour;
            g.HasPersonal |= r.HasPers;
        }
    }

    private static async Task<List<(int PlayerId, DateTime First, bool HasTour, bool HasPers)>> AggregateGamesAsync(
        TTRatingDB context, bool hand1, CancellationToken cancellationToken)
    {
        // Only games flagged IsValuable count towards first-play dates and game-type flags.
        var valuableGames = context.Games
            .Where(g => g.IsValuable);

        // The two projections differ only in which hand's PlayerId is read. The date falls back to
        // SubmitDate when ConfirmDate is null, and a game counts as tournament play if either
        // tournament id is set.
        var playerGames = hand1
            ? valuableGames.Select(g => new
            {
                PlayerId = g.PlayerHand1.PlayerId,
                Date = g.ConfirmDate ?? g.SubmitDate,
                IsTour = g.TournamentId != null || g.ExternalTournamentId != null
            })
            : valuableGames.Select(g => new
            {
                PlayerId = g.PlayerHand2.PlayerId,
                Date = g.ConfirmDate ?? g.SubmitDate,
                IsTour = g.TournamentId != null || g.ExternalTournamentId != null
            });

        // Grouping runs in the database. A player with both kinds of game gets HasTour and HasPers
        // both true.
        var grouped = playerGames
            .GroupBy(x => x.PlayerId)
            .Select(grp => new
            {
                PlayerId = grp.Key,
                First = grp.Min(x => x.Date),
                HasTour = grp.Any(x => x.IsTour),
                HasPers = grp.Any(x => !x.IsTour)
            })
            .AsNoTracking();

        var rows = await grouped.ToListAsync(cancellationToken);
        // Converted to named tuples to match the row shape that Merge accepts.
        return rows.Select(x => (x.PlayerId, x.First, x.HasTour, x.HasPers)).ToList();
    }

    /// <summary>
    /// For players with at least one rated hand, returns the date of their qualifying game at
    /// position EloQualificationPoints in date order. Players with fewer such games get their
    /// latest one instead.
    /// </summary>
    private static async Task<Dictionary<int, DateTime>> GetQualifiedDatesAsync(TTRatingDB context, CancellationToken cancellationToken)
    {
        var qualifiedIds = await context.Hands
            .Where(h => h.IsRated)
            .Select(h => h.PlayerId)
            .Distinct()
            .ToListAsync(cancellationToken);
        // Returning early skips the games query when no player has a rated hand.
        if (qualifiedIds.Count == 0) return new Dictionary<int, DateTime>();

        var qualifiedSet = qualifiedIds.ToHashSet();

        // Collects qualifying games from both hand sides for the qualified players. The id set is
        // sent into the query as a Contains filter.
        var ranked = context.Games
            .Where(g => g.IsValuable && g.IsQualifying && qualifiedSet.Contains(g.PlayerHand1.PlayerId))
            .Select(g => new { PlayerId = g.PlayerHand1.PlayerId, Date = g.ConfirmDate ?? g.SubmitDate })
            .Concat(context.Games
                .Where(g => g.IsValuable && g.IsQualifying && qualifiedSet.Contains(g.PlayerHand2.PlayerId))
                .Select(g => new { PlayerId = g.PlayerHand2.PlayerId, Date = g.ConfirmDate ?? g.SubmitDate }))
            .AsNoTracking();

        // The rows are grouped into date lists per player in memory, not in the database.
        var rows = await ranked.ToListAsync(cancellationToken);
        var byPlayer = new Dictionary<int, List<DateTime>>();
        foreach (var row in rows)
        {
            if (!byPlayer.TryGetValue(row.PlayerId, out var dates))
            {
                dates = new List<DateTime>();
                byPlayer[row.PlayerId] = dates;
            }
            dates.Add(row.Date);
        }

        var qualified = new Dictionary<int, DateTime>(byPlayer.Count);
        foreach (var (playerId, dates) in byPlayer)
        {
            // When there are fewer qualifying games than the threshold, the latest available date
            // is used.
            if (dates.Count < Configuration.AldenoConfiguration.EloQualificationPoints)
            {
                qualified[playerId] = dates.Max();
            }
            else
            {
                // The list is sorted ascending and indexed at threshold minus one. For example,
                // with a threshold of 3 and dates day 9, day 2, day 7, day 5, the sorted list is
                // 2, 5, 7, 9 and the result is day 7.
                dates.Sort();
                qualified[playerId] = dates[Configuration.AldenoConfiguration.EloQualificationPoints - 1];
            }
        }

        return qualified;
    }
    /// <summary>
    /// Selects non-external, non-guest players without a ComputedCountryAt who have at least one
    /// stored point. Location takes priority over LastGameLocation, which takes priority over
    /// LastChatLocation.
    /// </summary>
    public async Task<IReadOnlyList<PlayerLocationRow>> GetPlayersNeedingCountryAsync(CancellationToken cancellationToken = default)
    {
        using var context = GetContext();

        var rows = await context.Players
            .Where(p => !p.IsExternal && !p.IsTournamentGuest)
            .Where(p => p.ComputedCountryAt == null)
            .Where(p => p.Location != null || p.LastGameLocation != null || p.LastChatLocation != null)
            .Select(p => new { p.Id, Point = p.Location ?? p.LastGameLocation ?? p.LastChatLocation })
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        // The null check is repeated in memory before Point is dereferenced; X and Y are passed on
        // unchanged.
        return rows
            .Where(r => r.Point != null)
            .Select(r => new PlayerLocationRow(r.Id, r.Point!.X, r.Point.Y))
            .ToList();
    }

    public async Task UpdateCountryCodesAsync(
        IReadOnlyDictionary<int, string> codesByPlayerId,
        DateTime computedAt,
        CancellationToken cancellationToken = default)
    {
        // An empty input returns without opening a context.
        if (codesByPlayerId.Count == 0) return;

        using var context = GetContext();
        var ids = codesByPlayerId.Keys.ToList();
        // Saves in batches of 500 ids; for example, 1200 keys give batches of 500, 500 and 200 and
        // three SaveChanges calls.
        for (var i = 0; i < ids.Count; i += 500)
        {
            foreach (var id in ids.Skip(i).Take(500))
            {
                // A stub carrying only the key and the two country columns is attached and just
                // those properties are marked modified. The generated UPDATE therefore touches
                // only those two columns and leaves the player's other columns alone.
                var player = new PlayerModel
                {
                    Id = id,
                    ComputedCountryCode = codesByPlayerId[id],
                    ComputedCountryAt = computedAt
                };
                context.Players.Attach(player);
                context.Entry(player).Property(p => p.ComputedCountryCode).IsModified = true;
                context.Entry(player).Property(p => p.ComputedCountryAt).IsModified = true;
            }
            await context.SaveChangesAsync(cancellationToken);
            // Clearing the tracker after each batch keeps it from growing across batches.
            context.ChangeTracker.Clear();
        }
    }

    /// <summary>
    /// Read-only lookup of the first snapshot matching kind and range; returns null when there is
    /// none.
    /// </summary>
    public async Task<StatsSnapshotModel?> GetSnapshotAsync(string kind, string range, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await context.StatsSnapshots
            .Where(s => s.Kind == kind && s.Range == range)
            .AsNoTracking()
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Returns the AsOf value of every snapshot row, unfiltered and in no specified order.
    /// </summary>
    public async Task<IReadOnlyList<DateTime>> GetSnapshotAsOfsAsync(CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await context.StatsSnapshots.Select(s => s.AsOf).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Upserts the snapshot for a (kind, range) pair: it updates the row if one is found and
    /// otherwise inserts a new one.
    /// </summary>
    public async Task SaveSnapshotAsync(
        string kind,
        string range,
        DateTime asOf,
        string payload,
        DateTime updatedAt,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var existing = await context.StatsSnapshots
            .FirstOrDefaultAsync(s => s.Kind == kind && s.Range == range, cancellationToken);

        if (existing != null)
        {
            existing.AsOf = asOf;
            existing.Payload = payload;
            existing.UpdatedAt = updatedAt;
            await context.SaveChangesAsync(cancellationToken);
            return;
        }

        var inserted = new StatsSnapshotModel
        {
            Kind = kind,
            Range = range,
            AsOf = asOf,
            Payload = payload,
            UpdatedAt = updatedAt
        };
        context.StatsSnapshots.Add(inserted);
        // The insert can fail with DbUpdateException, for example if another writer has added the
        // same pair since the lookup.
        try
        {
            await context.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            // A concurrent writer inserted this (kind, range) first.
            context.Entry(inserted).State = EntityState.Detached;
            // The failed insert is detached first so the next SaveChanges does not attempt it
            // again; the row is then read back.
            existing = await context.StatsSnapshots
                .FirstOrDefaultAsync(s => s.Kind == kind && s.Range == range, cancellationToken);
            // If no row is found, the failure is treated as something other than a race, and the
            // original exception is rethrown.
            if (existing == null) throw;

            existing.AsOf = asOf;
            existing.Payload = payload;
            existing.UpdatedAt = updatedAt;
            await context.SaveChangesAsync(cancellationToken);
        }
    }
}
