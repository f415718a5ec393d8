namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when player hand was not found by a specified id
/// </summary>
[Serializable]
public class HandNotFoundException : Exception {
    /// <summary>
    ///  Id of the specified hand
    /// </summary>
    public int? HandId { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="HandNotFoundException"/> class.
    /// </summary>
    public HandNotFoundException()
        : base("Player hand not found") { }

    /// <summary>
    /// Initializes a new instance of the <see cref="HandNotFoundException"/> class with a specified hand id.
    /// </summary>
    /// <param name="handId">Id of the specified hand</param>
    public HandNotFoundException(int handId)
        : base($"Player hand {handId} not found") {
        // Kept so callers can report the missing hand.
        HandId = handId;
    }
}
