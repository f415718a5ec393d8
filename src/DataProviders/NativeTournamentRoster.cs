using System.Collections.Generic;

namespace ALDENO.DataProviders;

/// <summary>
/// Projection of a native tournament: its roster user-id set plus the cached announcement-post handle when
/// one has already been posted.
/// </summary>
/// <param name="TournamentId">The tournament's primary-key id.</param>
/// <param name="Name">Tournament name.</param>
/// <param name="AnnouncementChatId">Telegram chat id the cached announcement was posted to, or <c>null</c> when no announcement has been cached yet.</param>
/// <param name="AnnouncementMessageId">Telegram message id of the cached announcement, or <c>null</c> when not yet posted.</param>
/// <param name="RttfUserIds">The tournament's roster as a set of user ids.</param>
public record NativeTournamentRoster(
    int TournamentId,
    string Name,
    long? AnnouncementChatId,
    int? AnnouncementMessageId,
    IReadOnlySet<int> RttfUserIds)
{
}
