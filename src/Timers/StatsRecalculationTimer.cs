/*
 * Runs the admin statistics recalculation at most once per UTC day, no earlier than 05:00 UTC once
 * a run is known. It is polled every ten minutes and also on start. `_lastRunDateUtc` holds the
 * UTC day the last run counts for. On the first tick after start it is seeded from the last stored
 * recalculation time, so a restart does not repeat a run that already happened.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.Services.Abstractions;
using ALDENO.Timers.Core;

namespace ALDENO.Timers;

public class StatsRecalculationTimer : TimersBase
{
    internal const int ScheduledUtcHour = 5;

    private DateTime _lastRunDateUtc = DateTime.MinValue;

    public StatsRecalculationTimer(IServiceScopeFactory serviceScopeFactory, ILogger<StatsRecalculationTimer> logger, TimeProvider timeProvider)
        : base(serviceScopeFactory, logger, timeProvider)
    {
    }

    public override TimeSpan? Interval => TimeSpan.FromMinutes(10);

    public override bool RunOnStart => true;

    internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        var now = _timeProvider.GetUtcNow().UtcDateTime;
        var statsService = serviceProvider.GetRequiredService<IStatsService>();
        // MinValue means no run is known to this instance yet. If the stored time is older than
        // the most recent 05:00 slot, the field stays MinValue and a run starts at once, whatever
        // the hour.
        if (_lastRunDateUtc == DateTime.MinValue)
        {
            var lastRecalculatedAt = await statsService.GetLastRecalculatedAtAsync(cancellationToken);
            if (lastRecalculatedAt.HasValue && lastRecalculatedAt.Value >= LastScheduledRunUtc(now))
            {
                // A worker restart must not repeat the scheduled run that already happened. A run
                // recorded before 05:00 counts for the previous day.
                _lastRunDateUtc = lastRecalculatedAt.Value.Hour < ScheduledUtcHour
                    ? lastRecalculatedAt.Value.Date.AddDays(-1)
                    : lastRecalculatedAt.Value.Date;
            }
        }

        // Skips when a run already counts for today, or when a run is known and it is before
        // 05:00. Example: the last run counts for day D, and it is 03:00 on D+1, so this skips; at
        // 05:00 on D+1 the dates differ and the recalculation runs.
        if (_lastRunDateUtc.Date == now.Date || (_lastRunDateUtc != DateTime.MinValue && now.Hour < ScheduledUtcHour))
        {
            return;
        }

        var log = serviceProvider.GetRequiredService<ILogger<StatsRecalculationTimer>>();
        log.LogInformation("Starting admin statistics recalculation.");

        var asOf = await statsService.RecalculateAsync(cancellationToken);
        // Set only after RecalculateAsync returns; if it throws, the field is unchanged and the
        // next tick tries again.
        _lastRunDateUtc = now.Date;
        log.LogInformation("Admin statistics recalculation completed. As of {AsOf}.", asOf);
    }

    /// <summary>
    /// Example: at 03:00 on day D this returns 05:00 on D-1. At 07:00 on day D it returns 05:00 on
    /// D.
    /// </summary>
    internal static DateTime LastScheduledRunUtc(DateTime now)
    {
        var scheduled = now.Date.AddHours(ScheduledUtcHour);
        return now >= scheduled ? scheduled : scheduled.AddDays(-1);
    }
}
