/*
 * Every hour, computes a cutoff twelve hours in the past and cancels each tournament the
 * repository returns as having expired registration before it. Cancellation goes through the
 * tournament service. A failure for one tournament is logged, and the rest are still processed.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Timers.Core;
using ALDENO.Tournaments;

namespace ALDENO.Timers;

public class TournamentRegistrationTimer : TimersBase
{
    public TournamentRegistrationTimer(IServiceScopeFactory serviceScopeFactory, ILogger<TournamentRegistrationTimer> logger) : base(serviceScopeFactory, logger)
    {
    }

    public override int? IntervalInMinutes => 60;

    /// <summary>
    /// Grace period after RegistrationEndDate before auto-cancelling.
    /// Gives the organizer time to react before the tournament is cancelled.
    /// </summary>
    private static readonly TimeSpan GracePeriod = TimeSpan.FromHours(12);

    internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        var logger = serviceProvider.GetRequiredService<ILogger<TournamentRegistrationTimer>>();
        var tournamentRepository = serviceProvider.GetRequiredService<ITournamentRepository>();
        var tournamentService = serviceProvider.GetRequiredService<ITournamentService>();
        // Current time comes from the injected TimeProvider rather than from the system clock
        // directly.
        var timeProvider = serviceProvider.GetRequiredService<TimeProvider>();

        // For a run at 20:00 UTC the cutoff is 08:00 UTC the same day. With the hourly interval, a
        // tournament may be cancelled up to an hour after it passes the cutoff.
        var cutoff = timeProvider.GetUtcNow().UtcDateTime - GracePeriod;
        var expiredTournaments = await tournamentRepository.GetExpiredRegistrationTournamentsAsync(cutoff, cancellationToken);

        foreach (var tournament in expiredTournaments)
        {
            // The try/catch is per tournament, so one failed cancellation does not stop the
            // others.
            try
            {
                // Cancelled in the organizer's name, without rating the games already played.
                await tournamentService.CancelTournamentAsync(tournament.Id, tournament.OrganizerId, registerCompleted: false, cancellationToken);
                logger.LogInformation(
                    "Auto-cancelled expired registration tournament {TournamentId} (start date {StartDate})",
                    tournament.Id,
                    tournament.StartDate);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to auto-cancel expired registration tournament {TournamentId}", tournament.Id);
            }
        }
    }
}
