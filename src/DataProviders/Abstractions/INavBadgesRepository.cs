namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Unread counts behind the site's navigation badges, one scan per player.
/// </summary>
public interface INavBadgesRepository
{
    /// <summary>
    /// The moderator flags add the counts that only moderators see.
    /// </summary>
    Task<NavBadges> GetBadgesAsync(
        int playerId,
        bool isVenueModerator,
        bool isChatModerator,
        CancellationToken cancellationToken = default);
}
