using ALDENO.DataProviders;
using ALDENO.DataProviders.Models;
using ALDENO.Services.Abstractions;
using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Moderation queue, decisions, bans, moderator settings and alerts.
/// </summary>
public interface IModerationRepository
{
    /// <summary>
    /// Players with at least one open report.
    /// </summary>
    Task<List<ModerationQueueItem>> GetQueueAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads one target's queue entry. Mentions are loaded only when asked for.
    /// </summary>
    Task<ModerationQueueItem> GetQueueItemAsync(int targetPlayerId, bool withMentions = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Applies a moderation decision. A null until carries no end time.
    /// </summary>
    Task<DecisionResult> DecideAsync(
        int moderatorId,
        DecisionDraft draft,
        DateTime? until,
        CancellationToken cancellationToken = default);

    Task<ModerationDecisionModel> GetDecisionAsync(int decisionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The most recent decision taken on a player.
    /// </summary>
    Task<ModerationDecisionModel> GetLatestDecisionAsync(int targetPlayerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Cursor paging: passing the smallest id already shown as the next call's <paramref name="beforeId"/>
    /// pulls the next page with no overlap or gap.
    /// </summary>
    Task<List<ModerationDecisionModel>> GetDecisionsAsync(
        int? beforeId,
        int take,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// How many reports still point at each decision that had some; a decision missing from the
    /// result has none left. One aggregate, so the log does not issue a count query per decision.
    /// </summary>
    Task<Dictionary<int, int>> CountReportsByDecisionAsync(
        IReadOnlyCollection<int> decisionIds,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// All bans currently in force.
    /// </summary>
    Task<List<PlayerBanModel>> GetActiveBansAsync(CancellationToken cancellationToken = default);

    Task<ModeratorSettingsModel> GetSettingsAsync(int moderatorId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stores whether the moderator wants Telegram alerts.
    /// </summary>
    Task<ModeratorSettingsModel> SetSettingsAsync(
        int moderatorId,
        bool telegramNotify,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Moderators who receive alerts.
    /// </summary>
    Task<List<PlayerModel>> GetAlertedModeratorsAsync(CancellationToken cancellationToken = default);

    Task<List<ModerationAlertModel>> GetOpenAlertsAsync(int targetPlayerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The chat and message ids are stored so the alert can be edited or closed later.
    /// </summary>
    Task<ModerationAlertModel> AddAlertAsync(
        int moderatorId,
        int targetPlayerId,
        long telegramChatId,
        int telegramMessageId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing alert record.
    /// </summary>
    Task TouchAlertAsync(int alertId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Closes a target's open alerts against the decision that settled them.
    /// </summary>
    Task CloseAlertsAsync(int targetPlayerId, int decisionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Undoes a decision. The error half of the result explains a refusal.
    /// </summary>
    Task<(RevertResult result, ModerationError error)> RevertAsync(
        int moderatorId,
        int decisionId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lifts the player's ban of the given scope.
    /// </summary>
    Task<LiftResult> LiftBanAsync(int moderatorId, int playerId, BanScope scope, CancellationToken cancellationToken = default);
}
