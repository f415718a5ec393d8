namespace ALDENO.DataProviders;

/// <summary>
/// The outcome of claiming an idempotency key, and it decides whether the mutation runs at all.
/// </summary>
public enum IdempotencyClaimStatus
{
    /// <summary>
    /// The key was claimed for this request; execute the mutation.
    /// </summary>
    Acquired,

    /// <summary>
    /// A previous attempt completed; replay the stored response.
    /// </summary>
    Completed,

    /// <summary>
    /// An attempt is still running; tell the client to retry shortly.
    /// </summary>
    InProgress,

    /// <summary>
    /// The key is bound to a different payload.
    /// </summary>
    Mismatch,
}
