namespace ALDENO.ExternalRatings.Abstractions;

/// <summary>
/// Shared throttle in front of RTTF requests. Each route keeps its own window.
/// </summary>
public interface IRttfThrottle
{
    /// <summary>
    /// Marks the current task as the one waiting on RTTF, so several search tabs funnel into one visible
    /// wait, and runs <paramref name="onFirstWait"/> once when that wait is about to begin.
    /// </summary>
    IDisposable AllowWaiting(Func<TimeSpan, CancellationToken, Task> onFirstWait = null);

    /// <summary>
    /// How long the route must still wait; zero means a request may go now.
    /// </summary>
    Task<TimeSpan> GetRemainingAsync(RttfRoute route, CancellationToken cancellationToken = default);

    /// <summary>
    /// Waits out the route's window before a request is sent.
    /// </summary>
    Task BeforeRequestAsync(RttfRoute route, CancellationToken cancellationToken);

    /// <summary>
    /// Updates the throttle state from the response; the flag tells the caller how to proceed.
    /// </summary>
    Task<bool> OnResponseAsync(HttpResponseMessage response, RttfRoute route, CancellationToken cancellationToken);

    /// <summary>
    /// Records a connection that dropped without a response; <paramref name="willRetry"/> tells
    /// whether the caller tries again.
    /// </summary>
    void OnConnectionDropped(HttpRequestMessage request, RttfRoute route, HttpRequestException exception, bool willRetry);
}
