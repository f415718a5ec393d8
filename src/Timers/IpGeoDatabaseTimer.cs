/*
 * Runs the IP geolocation database update from the timer framework, configured for a six-hour
 * interval and to run on start. Each tick resolves IpGeoDatabaseUpdater from the given provider
 * and returns its update task.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.IpGeo;
using ALDENO.Timers.Core;

namespace ALDENO.Timers;

public class IpGeoDatabaseTimer : TimersBase
{
    public IpGeoDatabaseTimer(IServiceScopeFactory serviceScopeFactory, ILogger<IpGeoDatabaseTimer> logger, TimeProvider timeProvider)
        : base(serviceScopeFactory, logger, timeProvider)
    {
    }

    public override TimeSpan? Interval => TimeSpan.FromHours(6);

    public override bool RunOnStart => true;

    internal override Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        // The updater's task is returned without awaiting, so any failure surfaces to the base
        // timer through that task.
        return serviceProvider.GetRequiredService<IpGeoDatabaseUpdater>().UpdateAsync(cancellationToken);
    }
}
