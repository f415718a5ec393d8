/*
 * Runs as a hosted background service that keeps restarting a Telegram receiver until the host
 * stops. Each pass opens a new async scope, resolves TReceiverService, signals reconnectNotifier
 * and awaits ReceiveAsync. If that call returns, the loop starts again at once. If it throws, the
 * loop logs the error and waits ErrorCooldown (5 s) before the next pass.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ALDENO.Timers.Abstractions;

namespace ALDENO.Core;

public abstract class PollingServiceBase<TReceiverService>(
    IServiceProvider serviceProvider,
    ILogger<PollingServiceBase<TReceiverService>> logger,
    IReconnectNotifier reconnectNotifier)
    : BackgroundService where TReceiverService : IReceiverService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        logger.LogInformation("Starting polling service");

        await DoWork(stoppingToken);
    }

    private async Task DoWork(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            logger.LogInformation("Start PollingService execution.");
            try
            {
                logger.LogDebug("Creating new service scope");
                // Each pass gets a new scope, so scoped services are disposed after every session
                // or failure and built fresh on the next pass.
                await using (var scope = serviceProvider.CreateAsyncScope())
                {
                    logger.LogDebug("Service scope created, getting receiver service");
                    var receiver = scope.ServiceProvider.GetRequiredService<TReceiverService>();
                    logger.LogDebug("Notifying session start");
                    // Runs before ReceiveAsync on every pass, including passes after a failure, so
                    // the notifier sees each restart.
                    reconnectNotifier.Notify(stoppingToken);
                    logger.LogDebug("Starting ReceiveAsync");
                    await receiver.ReceiveAsync(stoppingToken);
                    logger.LogInformation("ReceiveAsync completed normally");
                } // ✅ Scope disposed here, releases DbContext and connection
            }
            catch (Exception ex)
            {
                // Log and continue to next polling iteration
                logger.LogError("Polling failed with exception: {Exception}", ex);
                
                // Apply cooldown to prevent infinite exception loop
                logger.LogDebug("Applying 5s cooldown after exception");
                // This delay is outside the try. If shutdown is requested, it throws
                // OperationCanceledException, which leaves DoWork and ExecuteAsync. That includes
                // a ReceiveAsync call that was itself cancelled by shutdown.
                await Task.Delay(CriticalErrorDetector.ErrorCooldown, stoppingToken);
            }
        }
        
        // This executes every time the loop check fails
        logger.LogWarning("Polling loop exited - stoppingToken.IsCancellationRequested: {IsCancellationRequested}", stoppingToken.IsCancellationRequested);
    }
}
