using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// RTTF identity and city/born linkage.
/// </summary>
public interface IRttfRepository
{
    /// <summary>
    /// The optional parameters default to null; which of them are applied depends on the
    /// implementation.
    /// </summary>
    Task<PlayerModel?> UpdateRttfProfileAsync(int playerId, int? rttfUserId = null, string? rttfUserName = null, bool? useRttfName = null);
    /// <summary>
    /// Links the player to an RTTF user and records who made the link (linkedByPlayerId) plus the
    /// city and birth year. bornYear may be null.
    /// </summary>
    Task<PlayerModel?> LinkRttfProfileAsync(int playerId, int rttfUserId, string rttfUserName, int linkedByPlayerId, string city, int? bornYear, CancellationToken cancellationToken = default);
    /// <summary>
    /// Removes the RTTF link; returns null when the player is missing.
    /// </summary>
    Task<PlayerModel?> UnlinkRttfProfileAsync(int playerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the player's RTTF city and born year (from the admin city/born overlay). Idempotent; no-op if unchanged.
    /// </summary>
    Task UpdateRttfCityBornAsync(int playerId, string? city, int? bornYear, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every confirmed RTTF-linked player (RttfUserId set + RttfConfirmedDate set) whose city or born year is
    /// missing or stale, paired with their RttfUserId for the sync's batched rating-report lookup.
    /// </summary>
    Task<IReadOnlyList<(int PlayerId, int RttfUserId)>> GetConfirmedRttfPlayersMissingCityBornAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Writes RTTF-derived rating snapshot fields onto the player's hand (strict all-null guard),
    /// upserts one <see cref="HandRatingHistoryModel"/> row per snapshot date/iteration, and optionally
    /// increments the hand's national-tournament counter.
    /// </summary>
    Task<HandModel?> UpdateHandAsync(HandModel hand, int? externalTournamentsCount = null);

    /// <summary>
    /// Confirms the RTTF link by matching the confirmation string; returns null when no player is
    /// found.
    /// </summary>
    Task<PlayerModel?> ConfirmRttfProfileAsync(int rttfUserId, string confirmation, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the hand of the RTTF user for this hand type, creating it when absent. name is used
    /// when a new hand is created.
    /// </summary>
    Task<HandModel> GetOrCreateRttfPlayerHandAsync(int rttfUserId, HandType handType, string name, CancellationToken cancellationToken = default);
}
