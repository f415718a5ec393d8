namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when attempting to confirm an RTTF profile that is already linked to another player.
/// </summary>
[Serializable]
public class RttfProfileConflictException : Exception {
    /// <summary>
    /// Gets the RTTF user ID that caused the conflict.
    /// </summary>
    public int RttfUserId { get; }

    /// <summary>
    /// Gets the ID of the player that currently has this RTTF ID.
    /// </summary>
    public int ConflictingPlayerId { get; }

    /// <summary>
    /// Gets the name of the player that currently has this RTTF ID.
    /// </summary>
    public string ConflictingPlayerName { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="RttfProfileConflictException"/> class.
    /// </summary>
    /// <param name="rttfUserId">The RTTF user ID that caused the conflict.</param>
    /// <param name="conflictingPlayerId">The ID of the player that currently has this RTTF ID.</param>
    /// <param name="conflictingPlayerName">The name of the player that currently has this RTTF ID.</param>
    public RttfProfileConflictException(int rttfUserId, int conflictingPlayerId, string conflictingPlayerName)
        : base($"RTTF profile {rttfUserId} is already linked to player {conflictingPlayerId}.") {
        // All three values are required so callers can tell the user which player already holds
        // the profile.
        RttfUserId = rttfUserId;
        ConflictingPlayerId = conflictingPlayerId;
        // The name is kept for display only; the message carries just the ids.
        ConflictingPlayerName = conflictingPlayerName;
    }
}
