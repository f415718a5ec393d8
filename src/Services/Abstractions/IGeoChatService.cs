using NetTopologySuite.Geometries;
using ALDENO.Messages;
using ALDENO.DataProviders.Models;

namespace ALDENO.Services.Abstractions;

/// <summary>
/// Geo chat: anonymous messages readable to everyone inside a
/// radius around their author, with a per-reader radius setting.
///
/// Member identity is never exposed to other members.
/// </summary>
public interface IGeoChatService
{
    /// <summary>
    /// Paginated feed (newest first). <paramref name="location"/> is where
    /// <paramref name="readerId"/> currently is; their personal radius is
    /// applied. <paramref name="beforeId"/> is a page cursor (message id, exclusive).
    /// </summary>
    Task<GeoChatFeedPage?> GetFeedAsync(int readerId, Point location, int? beforeId, int take, CancellationToken cancellationToken = default);

    /// <summary>
    /// Posts a message from <paramref name="senderId"/> at the given location.
    /// </summary>
    Task<GeoChatSendResult> SendAsync(int senderId, string content, Point location, CancellationToken cancellationToken = default);

    /// <summary>Read-only snapshot: the reader's effective radius + unread count.</summary>
    Task<GeoChatStatus> GetStatusAsync(int readerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Persists the reader's personal radius to their profile —
    /// the radius belongs to the player, not the device, so every client shows
    /// the same feed.
    /// </summary>
    Task<(GeoChatStatus Status, GeoChatError Error)> SetRadiusAsync(int readerId, int radiusKm, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks the reader's GeoChat read (<paramref name="upToId"/> lets a client
    /// ack a page it actually displayed; when null, falls back to the current
    /// head). Returns the fresh status so every client clears its badge in one
    /// round-trip.
    /// </summary>
    Task<GeoChatStatus> MarkReadAsync(int readerId, int? upToId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Cheap existence check — does the chat hold any new message for the
    /// reader? Backs the nav-tab badge.
    /// </summary>
    Task<bool> HasNewMessagesAsync(int readerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Crowd signal ("app activity") around <paramref name="location"/>.
    /// Anonymous, read-only — the hook for "others are messaging here, want to join?".
    /// </summary>
    Task<GeoChatActivity> GetActivityAsync(Point location, CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolves a raw GeoChat message into the render-ready view for
    /// <paramref name="readerId"/>.
    /// </summary>
    Task<GeoChatView> ResolveAsync(GeoChatMessageModel message, int readerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The reader's geochat state for the inbox announcement.
    /// </summary>
    Task<GeoChatReaderState> GetReaderStateAsync(int readerId, CancellationToken cancellationToken = default);
}
