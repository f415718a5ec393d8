using ALDENO.Messages;

namespace ALDENO.Exceptions;

/// <summary>
/// Thrown by the account endpoints when the requesting player has an effective ban and is
/// not permitted to register, log in, resolve a session or delete their account. Mapped to
/// 403 Forbidden; <see cref="Ban"/> carries the machine-readable reason code and, for a
/// temporary ban, the time it expires.
/// </summary>
public class AccountBannedException : Exception
{
    /// <summary>
    /// Only read is shown here; nothing in this file sets it, so treat it as possibly null until
    /// the constructor path is known.
    /// </summary>
    public PlayerBan Ban { get; }
}
