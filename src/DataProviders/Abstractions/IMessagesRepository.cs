using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Repository for private chat messages between players.
/// </summary>
public interface IMessagesRepository
{
    /// <summary>
    /// Returns the list of conversations for a recipient, ordered by the date of the first message descending.
    /// </summary>
    Task<List<ConversationInfo>> GetConversationsAsync(int recipientId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns messages between two players ordered by creation time.
    /// </summary>
    Task<List<PrivateMessagesModel>> GetMessagesAsync(int recipientId, int senderId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new message.
    /// </summary>
    Task<PrivateMessagesModel?> AddMessageAsync(int senderId, int recipientId, string content, NetTopologySuite.Geometries.Point? location = null, CancellationToken cancellationToken = default);
}
