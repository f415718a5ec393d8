namespace ALDENO.Exceptions;

/// <summary>
/// Thrown when an update attempts to change a player's gender after it has already been
/// set — gender is required at registration and cannot be changed afterwards.
/// </summary>
[Serializable]
public class GenderAlreadySetException : Exception
{
    /// <summary>
    /// The id of the player whose gender update was refused, echoed in the message text.
    /// </summary>
    public int PlayerId { get; }

    public GenderAlreadySetException(int playerId)
        : base($"Player {playerId} has already set their gender; it cannot be changed.")
    {
        PlayerId = playerId;
    }
}
