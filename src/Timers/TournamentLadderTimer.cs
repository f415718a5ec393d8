using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.Timers.Core;
using ALDENO.Tournaments;

namespace ALDENO.Timers;

/// <summary>
/// Drives the ladder lifecycle: a <c>Scheduled</c> ladder whose
/// <c>ScheduledStartTime</c> has passed is auto-started.
/// </summary>
public  class TournamentLadderTimer :
	TimersBase
{
	/// <inheritdoc />
	public  TournamentLadderTimer(
		IServiceScopeFactory serviceScopeFactory,
		ILogger<TournamentLadderTimer> logger,
		TimeProvider timeProvider)
		: base(serviceScopeFactory, logger, timeProvider)
	{
	}

	/// <summary>
	/// Auto-starts due ladders, draws due rounds and processes finished ladders.
	/// </summary>
	internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
	{
		// Resolved from the per-tick scope passed in, so each run gets its own scoped service
		// instance.
		var tournamentService = serviceProvider.GetRequiredService<ITournamentService>();

		// Auto-start first, then the draw. Ordering lets a ladder that
		// just flipped to Started move its initial round out in a single tick
		// instead of one tick for the start + another tick later for the draw.
		await tournamentService.StartDueLaddersAsync(cancellationToken);
		await tournamentService.DrawDueLaddersAsync(cancellationToken);
		// Runs after the start and draw passes, so a ladder finished by this tick's draw is
		// processed in the same tick rather than the next one.
		await tournamentService.ProcessFinishedLaddersAsync(cancellationToken);
	}
}
