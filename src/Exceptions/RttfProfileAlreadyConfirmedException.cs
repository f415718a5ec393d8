namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when attempting to link an RTTF profile to a player that already has a confirmed RTTF link.
/// </summary>
[Serializable]
public class RttfProfileAlreadyConfirmedException : Exception {
    /// <summary>
    /// Gets the RTTF user ID the player is currently linked with.
    /// </summary>
    public int CurrentRttfUserId { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="RttfProfileAlreadyConfirmedException"/> class.
    /// </summary>
    /// <param name="currentRttfUserId">The RTTF user ID the player is currently linked with.</param>
    public RttfProfileAlreadyConfirmedException(int currentRttfUserId)
        : base($"Player already has a confirmed RTTF link ({currentRttfUserId}); it must be unlinked first.") {
        // The existing link must be removed before another RTTF profile can be linked.
        CurrentRttfUserId = currentRttfUserId;
    }
}
