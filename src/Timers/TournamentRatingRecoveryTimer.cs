using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using ALDENO.RatingSystems;
using ALDENO.Timers.Core;

namespace ALDENO.Timers;

/// <summary>
/// Scans for tournament games that completed without a pending_rating_calculations
/// row (e.g. lost to a race or a crash) and recovers their rating/points.
/// Runs on startup and on session start.
/// </summary>
public class TournamentRatingRecoveryTimer : TimersBase
{
    public TournamentRatingRecoveryTimer(IServiceScopeFactory serviceScopeFactory, ILogger<TournamentRatingRecoveryTimer> logger)
        : base(serviceScopeFactory, logger)
    {
    }

    /// <summary>
    /// A null interval means no periodic run; the flags below decide when this runs.
    /// </summary>
    public override int? IntervalInMinutes => null; // We run on Start and SessionStart only

    public override bool RunOnStart => true;

    public override bool RunOnSessionStart => true;

    internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        var logger = serviceProvider.GetRequiredService<ILogger<TournamentRatingRecoveryTimer>>();
        var gameRepository = serviceProvider.GetRequiredService<IGameRepository>();
        var ratingCalculator = serviceProvider.GetRequiredService<IRatingCalculator>();

        // Each game is recovered one at a time and a failure is not caught here, so an exception
        // stops recovery of the rest until the next start or session start.
        var stuck = await gameRepository.GetTournamentGamesWithoutRatingAsync();
        foreach (var game in stuck)
        {
            logger.LogWarning(
                "Recovering tournament game rating: game {GameId} (tournament {TournamentId}), {Hand1Id} vs {Hand2Id}, score {Score1}:{Score2}",
                game.Id, game.TournamentId, game.PlayerHand1Id, game.PlayerHand2Id, game.Score1, game.Score2);
            // Games are logged before recovery so hand ids and score are on record even if the
            // calculation throws.
            await ratingCalculator.RecoverTournamentGameRatingAsync(game);
        }
    }
}
