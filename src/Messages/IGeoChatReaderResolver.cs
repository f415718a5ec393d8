using ALDENO.DataProviders.Models;

namespace ALDENO.Messages;

/// <summary>
/// Turns shared and cached messages into one authenticated reader's view.
/// </summary>
public interface IGeoChatReaderResolver
{
    /// <summary>
    /// The reader's seen watermarks and block relations in one read.
    /// </summary>
    Task<GeoChatReaderState> GetReaderStateAsync(int readerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads the reader's state and block relations ahead of resolving messages.
    /// </summary>
    Task PrimeAsync(int readerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The moderation view that readers resolve against.
    /// </summary>
    GeoChatModeration Moderation();

    /// <summary>
    /// Builds one reader's view of a message.
    /// </summary>
    Task<GeoChatView> ResolveAsync(GeoChatMessageModel message, int readerId, CancellationToken cancellationToken = default);
}
