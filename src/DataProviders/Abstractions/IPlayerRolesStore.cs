using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Player roles on one in-memory hold, shared by the site's menu, the moderation action and the
/// geo-chat service.
/// </summary>
public interface IPlayerRolesStore
{
    /// <summary>
    /// The player's roles as held in memory.
    /// </summary>
    IReadOnlyCollection<Role> GetRoles(int playerId);

    /// <summary>
    /// Drops the in-memory hold; call this after any role change.
    /// </summary>
    void Invalidate();
}
