/*
 * Reposts tournament announcements that are due, polled every minute. Each tick resolves
 * ITournamentService from the given provider and awaits RepostDueAnnouncementsAsync. Which
 * announcements count as due is decided inside the service.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.Tournaments;
using ALDENO.Timers.Core;

namespace ALDENO.Timers;

public class TournamentAnnouncementRepostTimer : TimersBase
{
    public TournamentAnnouncementRepostTimer(IServiceScopeFactory serviceScopeFactory, ILogger<TournamentAnnouncementRepostTimer> logger, TimeProvider timeProvider)
        : base(serviceScopeFactory, logger, timeProvider)
    {
    }

    public override TimeSpan? Interval => TimeSpan.FromMinutes(1);

    internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        var tournamentService = serviceProvider.GetRequiredService<ITournamentService>();
        await tournamentService.RepostDueAnnouncementsAsync(cancellationToken);
    }
}
