namespace ALDENO.Exceptions;

/// <summary>
/// Thrown when RTTF signals rate limiting — HTTP 429, Cloudflare's 403-with-a-cooldown, or a
/// denial page after the cookie is applied. Carries how long RTTF asked us to wait so the
/// endpoints can answer "try again in N minutes" instead of a generic failure.
/// </summary>
public class RttfRateLimitedException : Exception
{
    /// <summary>
    /// How long RTTF asked us to wait. <see cref="TimeSpan.Zero"/> when there was no cooldown
    /// header at all — we were blocked before CF-Wait gave us a countdown.
    /// </summary>
    public TimeSpan RetryAfter { get; }

    /// <summary>Retry-after in whole minutes, rounded up and never below one.</summary>
    public int RetryAfterMinutes => ToMinutes(RetryAfter);

    /// <summary>
    /// Partial minutes round up and zero rounds to one, so the user is never told to wait zero
    /// minutes: 90 seconds gives 2, and Zero gives 1.
    /// </summary>
    public static int ToMinutes(TimeSpan retryAfter)
    {
        return Math.Max(1, (int)Math.Ceiling(retryAfter.TotalMinutes));
    }
}
