/*
 * Handles inactive players in two sequential passes. First, players returned for the
 * qualification-days setting have their qualification points set to the configured inactive value,
 * and every notification service is told. Second, players returned for the separate warning-days
 * setting only get warning notifications.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Notifications;
using ALDENO.Timers.Core;

namespace ALDENO.Timers;

public class InactivePlayersTimer(
   IServiceScopeFactory serviceScopeFactory,
   ILogger<InactivePlayersTimer> logger
) : TimersBase(serviceScopeFactory, logger)
{
    /// <summary>
    /// 24 * 60 gives 1440 minutes.
    /// </summary>
    public override int? IntervalInMinutes => 24 * 60;

    internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        var logger = serviceProvider.GetRequiredService<ILogger<InactivePlayersTimer>>();
        var database = serviceProvider.GetRequiredService<IDbService>();
        var notificationServices = serviceProvider.GetRequiredService<IEnumerable<INotificationService>>();
        var botSettings = serviceProvider.GetRequiredService<BotSettings>();

        // If the first pass throws, the warning pass does not run.
        await DeactivateInactivePlayersAsync(logger, database, notificationServices, botSettings, cancellationToken);
        await SendInactiveWarningsAsync(database, notificationServices, botSettings, cancellationToken);
    }

    /// <summary>
    /// Static, and all of its dependencies arrive as parameters, so it uses no instance state.
    /// </summary>
    internal static async Task DeactivateInactivePlayersAsync(
        ILogger<InactivePlayersTimer> logger,
        IDbService database,
        IEnumerable<INotificationService> notificationServices,
        BotSettings botSettings,
        CancellationToken cancellationToken)
    {
        var inactivePlayers = await database.GetInactivePlayersAsync(botSettings.Configuration.InactiveQualificationDays, cancellationToken);
        foreach (var hand in inactivePlayers)
        {
            logger.LogInformation($"Inactive player detected: {hand}.");
            // Points are stored before notifying. A failed notification leaves the new points in
            // place and stops the loop for the remaining players.
            await database.UpdateQualificationPointsAsync(hand.Id, botSettings.Configuration.InactiveQualificationPoints);

            // All notification services run concurrently for this player. WhenAll rethrows if any
            // of them fail, and completes at once when none are registered.
            await Task.WhenAll(notificationServices.Select(
               service => service.NotifyInactivePlayerAsync(hand, isWarning: false, cancellationToken)
            ));
        }
    }

    internal static async Task SendInactiveWarningsAsync(
        IDbService database,
        IEnumerable<INotificationService> notificationServices,
        BotSettings botSettings,
        CancellationToken cancellationToken)
    {
        // No points change in this pass.
        var soonHandicapChangingPlayers = await database.GetInactivePlayersWithoutNotificationsAsync(botSettings.Configuration.InactiveQualificationWarningDays, cancellationToken);
        foreach (var hand in soonHandicapChangingPlayers)
        {
            // isWarning: true separates this notice from the deactivation notice sent above.
            await Task.WhenAll(notificationServices.Select(
                service => service.NotifyInactivePlayerAsync(hand, isWarning: true, cancellationToken)
            ));
        }
    }
}
