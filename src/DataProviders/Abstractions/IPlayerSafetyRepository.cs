using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Player safety reports and chat blocks. These facts feed into a moderator's judgment, never into a
/// player's rating.
/// </summary>
public interface IPlayerSafetyRepository
{
    /// <summary>
    /// Both directions from one query: the player's blocks of people and the people blocking
    /// the player. The chat filters every message on them without a query per message.
    /// </summary>
    Task<(List<int> blocked, List<int> blockedBy)> GetBlockRelationsAsync(
        int playerId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The player's blocks with their details, for listing them.
    /// </summary>
    Task<List<PlayerBlockModel>> GetBlockedPlayersAsync(int playerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns false when already blocked.
    /// </summary>
    Task<bool> BlockAsync(int blockerId, int blockedId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns whether a block was actually removed.
    /// </summary>
    Task<bool> UnblockAsync(int blockerId, int blockedId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the stored report.
    /// </summary>
    Task<PlayerReportModel> AddReportAsync(PlayerReportModel report, CancellationToken cancellationToken = default);
}
