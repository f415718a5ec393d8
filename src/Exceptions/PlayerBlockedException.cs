namespace ALDENO.Exceptions;

/// <summary>
/// Thrown when a geo-chat message cannot be sent because one of the two players has
/// blocked the other.
/// <para>
/// Mapped to <c>403</c> by the exception middleware, like <see cref="PlayerRestrictedException"/>
/// (the same kind of enforced restriction), with its own content, and deliberately
/// <i>non-enumerable</i> — the client must word it without naming either player. It carries
/// both ids so the server can still say who blocked whom when it checks again at delivery
/// (see <see cref="ByRecipient"/>).
/// </para>
/// </summary>
[Serializable]
public class PlayerBlockedException : Exception
{
    /// <summary>The player who tried to send.</summary>
    public int SenderId { get; }

    /// <summary>The player they were trying to send to.</summary>
    public int RecipientId { get; }

    /// <summary>
    /// True when the recipient is the one who blocked; false when the sender is. Only the
    /// server cares — the message, like every geo-chat rejection, is the same to the client.
    /// </summary>
    public bool ByRecipient { get; }
}
