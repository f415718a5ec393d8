using Telegram.Bot.Types;

namespace ALDENO.Services.Abstractions;

/// <summary>
/// Represents the result of an ephemeral message send operation.
/// When <see cref="IsEphemeral"/> is <c>true</c>, the message was sent and will be
/// automatically deleted after the configured timeout – callers should NOT update
/// workflow state. When <c>false</c>, the message was NOT sent (best-effort) and
/// callers should treat it as the start of a new workflow.
/// </summary>
public sealed class EphemeralResult
{
    /// <summary>Gets whether the ephemeral message was sent and scheduled for deletion.</summary>
    public bool IsEphemeral { get; init; }

    /// <summary>Gets the Telegram message object; <c>null</c> when the send was skipped or failed.</summary>
    public Message? Message { get; init; }

    /// <summary>Gets the ephemeral message ID for deletion scheduling; <c>null</c> when the send was skipped.</summary>
    public int? EphemeralMessageId { get; init; }

    /// <summary>Gets the user ID for which the ephemeral message was scheduled for deletion.</summary>
    public long? ReceiverUserId { get; init; }

    /// <summary>
    /// A result indicating the message was NOT sent (best-effort).
    /// </summary>
    public static readonly EphemeralResult NotSent = new()
    {
        IsEphemeral = false,
        Message = null
    };
}
