using ALDENO.DataProviders.Models;

namespace ALDENO.Services.Abstractions;

/// <summary>A reported player in the moderation queue, with the open reports about them.</summary>
public sealed record ModerationQueueItem(PlayerModel Target, List<PlayerReportModel> Reports);
