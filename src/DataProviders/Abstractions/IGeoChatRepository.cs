/*
 * Declares the storage calls behind the geo chat: paging the shared feed, fetching messages and
 * their report marks by id, posting, and keeping each reader's radius, read mark, seen stamps and
 * mention state.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Messages;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Storage behind the location-based chat: messages, readers' radius and read marks, and seen stamps.
/// </summary>
public interface IGeoChatRepository
{
    Task<List<GeoChatMessageModel>> GetLatestAsync(int count, CancellationToken cancellationToken = default);

    /// <summary>
    /// Pages backwards from beforeId for one reader, narrowed by the optional box and the blocked
    /// ids. Unlimited and includeHidden stay off unless passed.
    /// </summary>
    Task<List<GeoChatMessageModel>> GetOlderAsync(
        int readerId,
        int beforeId,
        int count,
        (double, double, double, double)? box,
        IReadOnlyCollection<int> blockedIds,
        bool unlimited = false,
        bool includeHidden = false,
        CancellationToken cancellationToken = default);

    Task<List<GeoChatMessageModel>> GetMessagesAsync(IReadOnlyCollection<int> messageIds, CancellationToken cancellationToken = default);

    Task<Dictionary<int, (int, int)>> GetReportMarksAsync(IReadOnlyCollection<int> messageIds, CancellationToken cancellationToken = default);

    Task<GeoChatMessageModel> GetMessageAsync(int messageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stores the post with the sender's coordinates and the mentioned player ids.
    /// </summary>
    Task<GeoChatMessageModel> AddMessageAsync(
        int senderId,
        string content,
        double latitude,
        double longitude,
        IReadOnlyCollection<int> mentionIds,
        CancellationToken cancellationToken = default);

    Task<GeoChatReaderModel> SetRadiusAsync(int playerId, int radiusKm, CancellationToken cancellationToken = default);

    /// <summary>
    /// Moves the player's read mark to upToId and returns the updated reader row.
    /// </summary>
    Task<GeoChatReaderModel> MarkReadAsync(int playerId, int upToId, CancellationToken cancellationToken = default);

    Task<List<int>> MarkSeenAsync(IReadOnlyCollection<int> messageIds, DateTime seenAt, CancellationToken cancellationToken = default);

    Task<bool> HasUnreadMentionAsync(int playerId, CancellationToken cancellationToken = default);

    Task<GeoChatReaderState> LoadReaderStateAsync(int playerId, CancellationToken cancellationToken = default);
}
