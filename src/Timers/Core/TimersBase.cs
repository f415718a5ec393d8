/*
 * Runs a subclass's work on a periodic timer, and optionally once at start-up and once per
 * reconnect notification. InvokeAsync does the optional start-up run, starts the reconnect
 * listener in the background, and then loops on timer ticks until cancelled. Each run gets a fresh
 * async DI scope and calls the abstract InvokeInternalAsync with that scope's provider. Any
 * exception is reported through ITimersHelper and then swallowed, unless CriticalErrorDetector
 * flags it. A flagged exception is rethrown as ScopeRecreationRequiredException, which the callers
 * log, and the tick loop also waits a cooldown after it.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using ALDENO.Core;
using ALDENO.Exceptions;
using ALDENO.Timers.Abstractions;

namespace ALDENO.Timers.Core;

public abstract class TimersBase : ITimers, IDisposable
{
    private readonly PeriodicTimer? _timer;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger _logger;

    protected readonly TimeProvider _timeProvider;

    // interval in minutes
    public virtual int? IntervalInMinutes => 1;
    /// <summary>
    /// Derived from IntervalInMinutes, so the default 1 gives one minute, and null gives null, so
    /// no timer is created.
    /// </summary>
    public virtual TimeSpan? Interval => IntervalInMinutes.HasValue ? TimeSpan.FromMinutes(IntervalInMinutes.Value) : null;
    public virtual bool RunOnStart => false;
    public virtual bool RunOnSessionStart => false;

    protected TimersBase(IServiceScopeFactory serviceScopeFactory, ILogger logger)
        : this(serviceScopeFactory, logger, TimeProvider.System)
    {
    }

    protected TimersBase(IServiceScopeFactory serviceScopeFactory, ILogger logger, TimeProvider timeProvider)
    {
        TimeSpan? interval = Interval;
        // Interval is read only here, so the tick period is fixed for the object's lifetime, and a
        // null interval leaves _timer null.
        _timer = interval.HasValue ? new PeriodicTimer(interval.Value, timeProvider) : null;
        _timeProvider = timeProvider;
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    public async Task InvokeAsync(CancellationToken cancellationToken)
    {
        // When both flags are true, the start-up run is skipped and the first run waits for a
        // reconnect notification.
        if (RunOnStart && RunOnSessionStart == false)
        {
            try
            {
                await InvokeInternalWithErrorReportingAsync(cancellationToken);
            }
            catch (ScopeRecreationRequiredException ex)
            {
                _logger.LogWarning(ex,
                    "Critical error in {TimerType} during start-up run",
                    GetType().Name);
            }
        }

        if (RunOnSessionStart)
        {
            // Subscribe-only: listen for reconnect notifications in the background
            // WIHOUT waiting for the first one (otherwise the timer never starts)
            _ = ListenForReconnectsAsync(cancellationToken);
        }

        try
        {
            if (_timer != null)
            {
                // The first tick comes one Interval after the loop starts, not at once; the loop
                // ends when the timer is disposed, and cancellation throws and is caught below.
                while (await _timer.WaitForNextTickAsync(cancellationToken))
                {
                    try
                    {
                        await InvokeInternalWithErrorReportingAsync(cancellationToken);
                    }
                    catch (ScopeRecreationRequiredException ex)
                    {
                        // Critical error occurred - wait longer before retry
                        _logger.LogWarning(ex,
                            "Critical error in {TimerType}, retrying after cooldown",
                            GetType().Name);

                        // If cancellation fires during the cooldown, the throw leaves the loop
                        // through the outer catch.
                        await Task.Delay(CriticalErrorDetector.ErrorCooldown, cancellationToken);
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Expected on shutdown
        }
    }

    /// <summary>
    /// Keeps one scope for the listener's whole life, and each notification's own token, not the
    /// shutdown token, cancels that run.
    /// </summary>
    private async Task ListenForReconnectsAsync(CancellationToken cancellationToken)
    {
        await using AsyncServiceScope scope = _serviceScopeFactory.CreateAsyncScope();
        IReconnectNotifier notifier = scope.ServiceProvider.GetRequiredService<IReconnectNotifier>();
        try
        {
            await foreach (CancellationToken token in notifier.ReadAllAsync(cancellationToken))
            {
                try
                {
                    await InvokeInternalWithErrorReportingAsync(token);
                }
                catch (ScopeRecreationRequiredException ex)
                {
                    _logger.LogWarning(ex,
                        "Critical error in {TimerType} during reconnect run",
                        GetType().Name);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // shutdown
        }
    }

    private async Task InvokeInternalWithErrorReportingAsync(CancellationToken cancellationToken)
    {
        // The scope, and every service resolved from it, is disposed after each run, including
        // after an error is reported.
        await using AsyncServiceScope scope = _serviceScopeFactory.CreateAsyncScope();
        ITimersHelper helper = scope.ServiceProvider.GetRequiredService<ITimersHelper>();

        try
        {
            await InvokeInternalAsync(scope.ServiceProvider, cancellationToken);
        }
        catch (Exception ex)
        {
            // The caller name is passed explicitly, so reports name this method rather than the
            // subclass.
            await helper.ReportErrorToAdminAsync(ex, nameof(InvokeInternalWithErrorReportingAsync));

            // Critical errors should trigger scope recreation
            if (CriticalErrorDetector.IsCriticalError(ex, true))
            {
                throw new ScopeRecreationRequiredException(
                    "Critical error in timer", ex);
            }
        }
    }

    internal abstract Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken);

    /// <summary>
    /// Disposing the timer makes a pending WaitForNextTickAsync return false, which ends the tick
    /// loop.
    /// </summary>
    public void Dispose()
    {
        _timer?.Dispose();
        GC.SuppressFinalize(this);
    }
}
