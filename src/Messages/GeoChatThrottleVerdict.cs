namespace ALDENO.Messages;

/// <summary>
/// Why <see cref="IGeoChatThrottle.Check"/> accepts or turns back a message.
/// </summary>
public enum GeoChatThrottleVerdict
{
    /// <summary>
    /// The message passed the throttle.
    /// </summary>
    Allowed = 0,
    /// <summary>
    /// The rate limit was hit.
    /// </summary>
    TooFrequent = 1,
    /// <summary>
    /// The message repeats recent content.
    /// </summary>
    Duplicate = 2,
}
