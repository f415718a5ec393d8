using ALDENO.Messages;
using ALDENO.DataProviders.Models;

namespace ALDENO.Services.Abstractions;

/// <summary>
/// Error classification for the safety foundation: a player's personal
/// block list and reports.
/// </summary>
public enum SafetyError {
	/// <summary>
	/// None is the success value, so BlockAsync and UnblockAsync return it when nothing went wrong.
	/// </summary>
	None,
	/// <summary>
	/// Returned when a player tries to block or report themselves.
	/// </summary>
	SelfTarget,
	PlayerNotFound,
	MessageNotFound,  // report with an explicit message id that is gone
	CommentRequired,  // report without a required comment
}

/// <summary>
/// Blocks are directional: blockerId and blockedId are not interchangeable in BlockAsync and
/// UnblockAsync.
/// </summary>
public interface IPlayerSafetyService
{
	/// <summary>
	/// The block relations of <paramref name="playerId"/>.
	/// </summary>
	Task<BlockRelations> GetRelationsAsync(int playerId, CancellationToken cancellationToken = default);

	/// <summary>
	/// Blocks <paramref name="blockedId"/> for <paramref name="blockerId"/>.
	/// </summary>
	Task<SafetyError> BlockAsync(int blockerId, int blockedId, CancellationToken cancellationToken = default);

	/// <summary>
	/// Lifts the block of <paramref name="blockerId"/> on <paramref name="blockedId"/>.
	/// </summary>
	Task<SafetyError> UnblockAsync(int blockerId, int blockedId, CancellationToken cancellationToken = default);

	/// <summary>
	/// The players blocked by <paramref name="playerId"/>.
	/// </summary>
	Task<List<PlayerBlockModel>> GetBlockedAsync(int playerId, CancellationToken cancellationToken = default);

	/// <summary>
	/// Files a report from <paramref name="reporterId"/>.
	/// </summary>
	Task<ReportOutcome> ReportAsync(int reporterId, ReportDraft draft, CancellationToken cancellationToken = default);
}
