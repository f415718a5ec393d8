using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Storage behind the notification preferences. A missing row is a channel's default state, so an
/// answer never depends on whether the player has ever opened the settings.
/// </summary>
public interface INotificationPreferencesRepository
{
    /// <summary>
    /// With no stored row, the answer is the channel's default state.
    /// </summary>
    Task<bool> IsOptedOutAsync(
        int playerId,
        NotificationTopic topic,
        NotificationChannel channel,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// One query answering a whole fan-out instead of one per recipient. A recipient with no row is
    /// absent from the result, which is the channel's default state.
    /// </summary>
    Task<HashSet<int>> GetOptedOutPlayerIdsAsync(
        IReadOnlyCollection<int> playerIds,
        NotificationTopic topic,
        NotificationChannel channel,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Only the opted-out topics: a missing row is the channel's default state.
    /// </summary>
    Task<HashSet<NotificationTopic>> GetOptOutsAsync(
        int playerId,
        NotificationChannel channel,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// <paramref name="enabled"/> holds the desired state of every topic of the channel.
    /// </summary>
    Task SetEnabledAsync(
        int playerId,
        NotificationChannel channel,
        IReadOnlyDictionary<NotificationTopic, bool> enabled,
        CancellationToken cancellationToken = default);
}
