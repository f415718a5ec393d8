namespace ALDENO.Exceptions;

/// <summary>
/// No chat message with the given id is stored in the given channel — it was never sent
/// there, or it was removed already. Mapped to 404 Not Found by the exception middleware.
/// </summary>
public class GeoChatMessageNotFoundException : Exception
{
    /// <summary>
    /// Only read is shown here; nothing in this file assigns it.
    /// </summary>
    public int MessageId { get; }
}
