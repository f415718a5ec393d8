using ALDENO.DataProviders.Models;

namespace ALDENO.Messages;

/// <summary>
/// Each reader's own watermarks and block relations, kept in memory rather than rebuilt per
/// message, and invalidated on every block and unblock.
/// </summary>
public interface IGeoChatReaderStates
{
    /// <summary>
    /// The loader runs only when no state is held for the player.
    /// </summary>
    Task<GeoChatReaderState> GetStateAsync(int playerId, Func<Task<GeoChatReaderState>> loader);

    /// <summary>
    /// The loader runs only when no block relations are held for the player.
    /// </summary>
    Task<BlockRelations> GetBlocksAsync(int playerId, Func<Task<BlockRelations>> loader);

    /// <summary>
    /// Replaces the held state, for example after a read mark moves.
    /// </summary>
    void SetState(GeoChatReaderState state);

    void InvalidateState(int playerId);

    void InvalidateBlocks(int playerId);
}
