namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when attempting to change a player's main hand after it has already been set.
/// </summary>
[Serializable]
public class MainHandAlreadySetException : Exception {
    /// <summary>
    /// Gets the ID of the player whose main hand is locked.
    /// </summary>
    public int PlayerId { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MainHandAlreadySetException"/> class.
    /// </summary>
    /// <param name="playerId">The player ID whose main hand is already set.</param>
    public MainHandAlreadySetException(int playerId)
        : base($"Player {playerId} has already set their main hand; it cannot be changed.") {
        // A player id is always required; the main hand cannot be changed once set.
        PlayerId = playerId;
    }
}
