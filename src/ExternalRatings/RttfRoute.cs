namespace ALDENO.ExternalRatings;

/// <summary>
/// The two ways the bot reaches RTTF; each route has its own rate-limit window.
/// </summary>
public enum RttfRoute
{
    /// <summary>
    /// Throttled under its own key, separate from the proxy route.
    /// </summary>
    Direct = 0,
    /// <summary>
    /// Counted separately from the direct route.
    /// </summary>
    Proxy = 1,
}
