using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Services.Abstractions;

/// <summary>
/// Error classification for the moderation queue and moderation actions.
/// </summary>
public enum ModerationError {
	/// <summary>
	/// None means success; every other member names why a moderation call was refused, so callers
	/// compare against None rather than test truthiness.
	/// </summary>
	None,
	PlayerNotFound,
	MessageNotFound,   // message action whose message is gone
	CommentRequired,
	ReasonRequired,    // ban/unban without reason
	/// <summary>
	/// Unknown enum values arriving from clients end here instead of being coerced to a default
	/// action.
	/// </summary>
	InvalidRequest,    // unknown action/scope/purge
	AlreadyDecided,    // report closed in the meantime
	DecisionNotFound,  // revert of a decision that isn't in the journal
	NotRevertable,	   // decision lost the revert window
	BanNotFound,	   // unban of a player without an active ban
}

/// <summary>
/// Callers route every moderation action through DecideAsync; revert and unban are the only
/// separate entry points.
/// </summary>
public interface IModerationService
{
	/// <summary>
	/// Pending reports projected for the moderation queue.
	/// </summary>
	Task<List<ModerationQueueItem>> GetQueueAsync(CancellationToken cancellationToken = default);

	/// <summary>
	/// The one entry into the moderation pipeline.
	/// </summary>
	Task<DecisionOutcome> DecideAsync(int moderatorId, DecisionDraft draft, CancellationToken cancellationToken = default);

	/// <summary>Contextual revert of a decision within the window.</summary>
	Task<ModerationError> RevertAsync(int moderatorId, int decisionId, CancellationToken cancellationToken = default);

	/// <summary>Universal unban — manual button / "Cancel ban" on any decision card.</summary>
	Task<ModerationError> LiftBanAsync(int moderatorId, int playerId, BanScope scope, CancellationToken cancellationToken = default);

	/// <summary>The moderator journal, cursor-paginated; the int is the target's rating.</summary>
	Task<List<(ModerationDecisionModel Decision, int Rating)>> GetJournalAsync(int? beforeId, int take, CancellationToken cancellationToken = default);

	/// <summary>Every ban in effect right now.</summary>
	Task<List<PlayerBanModel>> GetActiveBansAsync(CancellationToken cancellationToken = default);

	/// <summary>A moderator's Telegram-notifications preference.</summary>
	Task<ModeratorSettingsModel> GetSettingsAsync(int moderatorId, CancellationToken cancellationToken = default);

	/// <summary>Writes the preference and returns the stored value.</summary>
	Task<ModeratorSettingsModel> SetSettingsAsync(int moderatorId, bool telegramNotify, CancellationToken cancellationToken = default);

	/// <summary>Notification hook for a freshly filed report.</summary>
	Task OnReportFiledAsync(PlayerReportModel report, CancellationToken cancellationToken = default);
}
