using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.Timers.Core;
using ALDENO.Tournaments;

namespace ALDENO.Timers;

/// <summary>
/// Periodically fills free tournament seats from the waitlist and notifies
/// about waitlist conflicts.
/// </summary>
public  class TournamentWaitlistConflictTimer :
	TimersBase
{
	/// <inheritdoc />
	public  TournamentWaitlistConflictTimer(
		IServiceScopeFactory serviceScopeFactory,
		ILogger<TournamentWaitlistConflictTimer> logger,
		TimeProvider timeProvider)
		: base(serviceScopeFactory, logger, timeProvider)
	{
	}

	/// <inheritdoc />
	public override TimeSpan? Interval => TimeSpan.FromMinutes(5);

	/// <summary>
	/// Runs the promotion pass first, then the conflict notification pass
	/// against the remaining waitlist.
	/// </summary>
	internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
	{
		// Runs every five minutes, so a freed seat can wait up to one interval before it is
		// filled.
		var tournamentService = serviceProvider.GetRequiredService<ITournamentService>();

		// Promotion runs first so seats filled here drop out of the waitlist before conflicts are
		// looked for; reversing the order would report players who are about to be seated.
		await tournamentService.FillFreeSeatsFromWaitlistAsync(cancellationToken);
		await tournamentService.NotifyWaitlistConflictsAsync(cancellationToken);
	}
}
