using ALDENO.Messages;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Active bans on one in-memory hold, shared by the moderation action and the geo-chat service.
/// </summary>
public interface IPlayerBansStore
{
    /// <summary>
    /// The player's ban as held in memory.
    /// </summary>
    PlayerBan Get(int playerId);

    /// <summary>
    /// Every ban currently in force.
    /// </summary>
    IReadOnlyDictionary<int, PlayerBan> GetActive();

    /// <summary>
    /// Drops the in-memory hold so the next read reloads it; call this after any ban change.
    /// </summary>
    void Invalidate();
}
