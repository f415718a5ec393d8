/*
 * Expires tournament guest link requests every five minutes. Each tick resolves ITournamentService
 * from the given provider and awaits ExpireGuestLinkRequestsAsync. That call decides which
 * requests have expired.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.Tournaments;
using ALDENO.Timers.Core;

namespace ALDENO.Timers;

public class TournamentGuestLinkTimer : TimersBase
{
    public TournamentGuestLinkTimer(IServiceScopeFactory serviceScopeFactory, ILogger<TournamentGuestLinkTimer> logger, TimeProvider timeProvider)
        : base(serviceScopeFactory, logger, timeProvider)
    {
    }

    public override TimeSpan? Interval => TimeSpan.FromMinutes(5);

    internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        var tournamentService = serviceProvider.GetRequiredService<ITournamentService>();
        await tournamentService.ExpireGuestLinkRequestsAsync(cancellationToken);
    }
}
