/*
 * A hosted background service that resolves every registered ITimers and runs all their
 * InvokeAsync loops at once, passing the host's stopping token.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ALDENO.Timers.Abstractions;

namespace ALDENO.Timers.Core;

public sealed class TimersDispatcher : BackgroundService
{
    private readonly ILogger<TimersDispatcher> _logger;
    private readonly IServiceProvider _serviceProvider;

    public TimersDispatcher(ILogger<TimersDispatcher> _logger, IServiceProvider _serviceProvider)
    {
        this._logger = _logger;
        this._serviceProvider = _serviceProvider;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Start TimersDispatcher execution.");

        try
        {
            // WhenAll waits for every timer to finish; if any faults, its exception is logged as
            // critical and not rethrown, while OperationCanceledException escapes the filter to
            // BackgroundService.
            await Task.WhenAll(_serviceProvider.GetRequiredService<IEnumerable<ITimers>>().Select(timer => timer.InvokeAsync(stoppingToken)));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogCritical(ex, "TimersDispatcher terminated unexpectedly");
        }
    }
}
