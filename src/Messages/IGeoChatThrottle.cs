namespace ALDENO.Messages;

/// <summary>
/// Rate and duplicate limiting for geo-chat posts.
/// </summary>
public interface IGeoChatThrottle
{
    /// <summary>
    /// Non-recording pre-check of rate and duplicate limits. Callers <see cref="Record"/> once the
    /// message is actually added.
    /// </summary>
    GeoChatThrottleVerdict Check(int playerId, string content);

    /// <summary>
    /// Call this only after the message is stored, so a refused post does not count.
    /// </summary>
    void Record(int playerId, string content);
}
