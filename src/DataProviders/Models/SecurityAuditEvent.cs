namespace ALDENO.DataProviders.Models;

/// <summary>
/// The security-audit event kinds recorded in the SecurityAuditLog table. The numeric values are the
/// persisted Event column — append-only, never renumber or reuse.
/// </summary>
public enum SecurityAuditEvent
{
    /// <summary>
    /// The numeric values are persisted; never change them.
    /// </summary>
    PasswordChanged = 1,
    PasswordReset = 2,
    EmailChanged = 3,
    TelegramLinked = 4,
    EmailChangeCancelled = 5,
    PlayersMerged = 6
}
