namespace ALDENO.PushNotifications;

/// <summary>
/// Where a player stands in one tournament.
/// </summary>
public enum ParticipationStatus
{
    /// <summary>
    /// Holds a place in the tournament.
    /// </summary>
    Participant,
    WaitingPair,
    Waitlist,
    /// <summary>
    /// No longer taking part.
    /// </summary>
    Dropped,
}
