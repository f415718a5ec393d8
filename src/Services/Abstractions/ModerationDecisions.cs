using ALDENO.DataProviders.Models;
using ALDENO.Messages;
using ALDENO.Types;

namespace ALDENO.Services.Abstractions;

/// <summary>
///     What a moderator decided and why. The target is the player the decision is about.
/// </summary>
public sealed record DecisionDraft(
    int TargetPlayerId,
    ModerationAction Action,
    ReportReason? Reason,
    string? Comment,
    TimeSpan? Term,
    ModerationPurge Purge,
    int? MessageId,
    DecisionSource Source);

/// <summary>What came of issuing a decision: the recorded decision, or the error it turned into.</summary>
public sealed record DecisionOutcome(
    ModerationDecisionModel? Decision,
    ModerationError Error,
    ModerationDecisionModel? Existing = null,
    PlayerBanModel? ExistingBan = null,
    int ReportsClosed = 0);
