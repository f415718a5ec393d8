using ALDENO.Actions.Abstractions;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.ExternalRatings.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.Timers.Core;

namespace ALDENO.Timers;

/// <summary>
/// Timer for periodic loading of external tournaments
/// </summary>
public class TournamentsTimer : TimersBase
{
    /// <summary>
    /// Constructor for timer for periodic loading of external tournaments
    /// </summary>
    /// <param name="serviceScopeFactory">Service scope factory</param>
    /// <param name="logger">Logger</param>
    public TournamentsTimer(IServiceScopeFactory serviceScopeFactory, ILogger<TournamentsTimer> logger) : base(serviceScopeFactory, logger)
    {
    }

    /// <summary>
    /// Interval in minutes. The timer runs every `IntervalInMinutes` minutes.
    /// </summary>
    public override int? IntervalInMinutes => 240;

    /// <summary>
    /// Whether the timer should run on start
    /// </summary>
    public override bool RunOnStart => true;

    /// <summary>
    /// Internal method to run the timer
    /// </summary>
    /// <param name="serviceProvider">Service provider</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns></returns>
    internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        var logger = serviceProvider.GetRequiredService<ILogger<TournamentsTimer>>();
        var externalTournamentRepository = serviceProvider.GetRequiredService<IExternalTournamentRepository>();
        var rttfTournaments = serviceProvider.GetRequiredService<IExternalTournamentProvider>();
        var importAction = serviceProvider.GetRequiredService<IImportAction>();

        // Only unfinished linked tournaments are reloaded on each 4-hour run.
        var unfinishedLinks = await externalTournamentRepository.GetUnfinishedExternalTournamentsAsync(true, cancellationToken);
        foreach (ExternalTournamentModel dbTournament in unfinishedLinks)
        {
            // The Uri constructor throws on a malformed stored link, and this sits outside the try
            // block, so one bad link ends the whole run.
            var link = new Uri(dbTournament.Link);

            ExternalRatings.Models.ExternalTournament tournament;
            try
            {
                // A load failure is logged and that tournament is skipped so the rest still
                // import; it is retried on the next run.
                tournament = await rttfTournaments.LoadAsync(link, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to load tournament {tournament}: {error}",
                    dbTournament,
                    ex.Message);
                //don't let other tournaments to be skipped due to this exception
                continue;
            }
            // The loaded tournament carries the database id so the import can link games back to
            // the stored record.
            tournament.DbId = dbTournament.Id;

            // Games are registered once the loaded tournament reports Completed status; an
            // unfinished one is loaded again on the next run.
            if (tournament.Status == ExternalRatings.Models.TournamentStatus.Completed)
            {
                // Without Telegram ids the import cannot run, so this is logged as critical and
                // the tournament is retried each run until they are set.
                if (dbTournament.TelegramIds == null)
                {
                    logger.LogCritical("Tournament {tournament} has not specified Telegram ids!",
                        dbTournament);
                }
                else
                {
                    await importAction.RegisterTournamentGamesAsync(tournament, dbTournament.TelegramIds.Value, dbTournament.ImportedBy, cancellationToken);
                }
            }
        }
    }
}
