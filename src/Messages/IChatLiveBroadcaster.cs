/*
 * Declares the live events sent to connected chat clients: new private messages and read marks,
 * and geo-chat posts, seen stamps, hidden messages and bans.
 */
using ALDENO.DataProviders.Models;

namespace ALDENO.Messages;

/// <summary>
/// Delivers private-chat and geo-chat events to connected clients.
/// </summary>
public interface IChatLiveBroadcaster
{
    Task PrivateMessageAsync(PrivateMessagesModel message, CancellationToken cancellationToken = default);

    Task PrivateReadAsync(int readerId, int authorId, int? upToId, CancellationToken cancellationToken = default);

    Task GeoChatMessageAsync(GeoChatMessageModel message, CancellationToken cancellationToken = default);

    Task GeoChatSeenAsync(int authorId, IReadOnlyCollection<int> messageIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// keepForAuthorId may be null; when set, it names one author id.
    /// </summary>
    Task GeoChatMessagesHiddenAsync(
        IReadOnlyCollection<int> messageIds,
        int? keepForAuthorId,
        CancellationToken cancellationToken = default);

    Task GeoChatBanAsync(int playerId, PlayerBan ban, CancellationToken cancellationToken = default);
}
