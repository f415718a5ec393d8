namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when player was not found by a specified id
/// </summary>
[Serializable]
public class PlayerNotFoundException : Exception {
    /// <summary>
    ///  Id of the specified player
    /// </summary>
    public int? PlayerId { get; }

    /// <summary>
    /// Set only by the token constructor; PlayerId is then null.
    /// </summary>
    public Guid? Token { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlayerNotFoundException"/> class.
    /// </summary>
    public PlayerNotFoundException()
        : base("Player not found") { }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlayerNotFoundException"/> class with a specified player id.
    /// </summary>
    /// <param name="playerId">Id of the specified player</param>
    public PlayerNotFoundException(int playerId)
        : base($"Player {playerId} not found") {
        PlayerId = playerId;
    }

    /// <summary>
    /// Used when a custom Telegram token does not resolve to a player.
    /// </summary>
    public PlayerNotFoundException(Guid token)
        : base($"Invalid or expired custom Telegram token {token}") {
        Token = token;
    }
}
