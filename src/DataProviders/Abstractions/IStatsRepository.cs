using ALDENO.DataProviders.Models;
using ALDENO.DataProviders.Statistics;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Read/write access behind the stats pages: the per-player projection, the stored snapshots,
/// and the country backfill target rows.
/// </summary>
public interface IStatsRepository
{
    /// <summary>
    /// Per-player rows that the stats are computed from.
    /// </summary>
    Task<IReadOnlyList<PlayerStatsProjection>> GetPlayerStatsProjectionAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Every player whose country is missing or not yet resolved to a country code, for the backfill.
    /// </summary>
    Task<IReadOnlyList<PlayerLocationRow>> GetPlayersNeedingCountryAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the country code on each given player, stamped with <paramref name="computedAt"/>.
    /// </summary>
    Task UpdateCountryCodesAsync(
        IReadOnlyDictionary<int, string> codesByPlayerId,
        DateTime computedAt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The stored snapshot of one stats variant, or null when none was stored yet.
    /// </summary>
    Task<StatsSnapshotModel> GetSnapshotAsync(string kind, string range, CancellationToken cancellationToken = default);

    /// <summary>
    /// The as-of times of the stored snapshots.
    /// </summary>
    Task<IReadOnlyList<DateTime>> GetSnapshotAsOfsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Upserts one snapshot variant.
    /// </summary>
    Task SaveSnapshotAsync(
        string kind,
        string range,
        DateTime asOf,
        string payload,
        DateTime updatedAt,
        CancellationToken cancellationToken = default);
}
