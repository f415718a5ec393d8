/*
 * Every minute, loads the active tournaments and runs three passes in order over each one-day
 * tournament's in-memory match list. The first alerts the organizer about called matches whose
 * players have not shown up. The second assigns the next matches to free tables and notifies both
 * players. The third tells the organizer once that every match is finished. Changes are written
 * back through the tournament repository, and the auto-call pass also copies table and status onto
 * the in-memory match so later checks in the same tick see it as Called.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.PushNotifications;
using ALDENO.Timers.Core;
using ALDENO.Types;

namespace ALDENO.Timers;

/// <summary>
/// Monitors live tournament matches:
/// - Detects no-show timeouts and fires organizer alerts
/// - Auto-calls next players to free tables (when AutoCallEnabled)
/// Runs every 1 minute during active tournaments.
/// </summary>
public class TournamentMatchTimer : TimersBase
{
    public TournamentMatchTimer(IServiceScopeFactory serviceScopeFactory, ILogger<TournamentMatchTimer> logger)
        : base(serviceScopeFactory, logger)
    {
    }

    /// <summary>
    /// Because the check runs once a minute, a no-show alert or auto-call can trail the moment it
    /// becomes due by up to about a minute.
    /// </summary>
    public override int? IntervalInMinutes => 1;

    internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        var log = serviceProvider.GetRequiredService<ILogger<TournamentMatchTimer>>();
        var tournamentRepo = serviceProvider.GetRequiredService<ITournamentRepository>();
        var pushService   = serviceProvider.GetRequiredService<IFcmNotificationService>();
        var refreshDebouncer = serviceProvider.GetRequiredService<ITournamentRefreshDebouncer>();

        var activeTournaments = await tournamentRepo.GetActiveTournamentsAsync(cancellationToken);

        foreach (var tournament in activeTournaments)
        {
            // Only one-day tournaments are processed; all others get no alerts, calls or
            // completion notice.
            if (!tournament.IsOneDayFormat)
            {
                continue;
            }

            // An exception in any pass is logged and skips the remaining passes for this
            // tournament only; the loop goes on to the next tournament.
            try
            {
                await ProcessNoShowAlertsAsync(tournament, tournamentRepo, pushService, log, cancellationToken);
                await ProcessAutoCallAsync(tournament, tournamentRepo, pushService, refreshDebouncer, log, cancellationToken);
                await ProcessAllCompleteNotificationAsync(tournament, tournamentRepo, pushService, log, cancellationToken);
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Error processing tournament {TournamentId}", tournament.Id);
            }
        }
    }

    // ---- No-show detection -------------------------------------------------

    private static async Task ProcessNoShowAlertsAsync(
        TournamentModel tournament,
        ITournamentRepository repo,
        IFcmNotificationService push,
        ILogger log,
        CancellationToken ct)
    {
        // A match qualifies once at least NoShowTimeoutMinutes have passed since CalledAt. With a
        // 10-minute timeout and CalledAt at 12:00, the tick at or after 12:10 picks it up. Matches
        // with two or more CallAttempts are excluded.
        var now          = DateTime.UtcNow;
        var timeoutMin   = tournament.NoShowTimeoutMinutes;

        // Find called matches that have been waiting for longer than the timeout
        var stalledMatches = tournament.Matches
            .Where(m => m.Status == TournamentMatchStatus.Called
                     && m.CalledAt.HasValue
                     && (now - m.CalledAt.Value).TotalMinutes >= timeoutMin
                     && m.CallAttempts < 2)
            .ToList();

        foreach (var match in stalledMatches)
        {
            // Falls back to the participant id when the participant or its player is not loaded.
            var p1Name = match.Participant1?.Player?.GetDisplayName() ?? match.Participant1Id.ToString();
            var p2Name = match.Participant2?.Player?.GetDisplayName() ?? match.Participant2Id.ToString();
            var message = $"Стол {match.TableNumber}: {p1Name} vs {p2Name}";

            log.LogWarning("No-show timeout for match {MatchId} in tournament {TournamentId}", match.Id, tournament.Id);

            push.SendNoShowAlertAsync(tournament.OrganizerId, tournament.Id, tournament.Name, message, ct);

            // Increment attempt so we don't keep spamming every minute
            match.CallAttempts++;
            // A match auto-called from 0 attempts reaches 1 when called and 2 after its first
            // alert, so the filter above excludes it and it is alerted only once.
            await repo.UpdateMatchAsync(match, ct);
        }
    }

    // ---- Auto-call ---------------------------------------------------------

    private static async Task ProcessAutoCallAsync(
        TournamentModel tournament,
        ITournamentRepository repo,
        IFcmNotificationService push,
        ITournamentRefreshDebouncer refreshDebouncer,
        ILogger log,
        CancellationToken ct)
    {
        // Auto-call needs the flag set and at least one table; a null or zero TablesCount means
        // nothing is assigned.
        if (!tournament.AutoCallEnabled || tournament.TablesCount is null or 0)
        {
            return;
        }

        var anyMatchCalled = false;

        // Tables are scanned from 1 upward, so the lowest-numbered free table gets the next match.
        for (var table = 1; table <= tournament.TablesCount.Value; table++)
        {
            // Skip if table still occupied by a called/active/in-progress match
            var tableOccupied = tournament.Matches.Any(m =>
                m.TableNumber == table
                && (m.Status == TournamentMatchStatus.Called
                 || m.Status == TournamentMatchStatus.Active
                 || m.Status == TournamentMatchStatus.InProgress));

            if (tableOccupied)
            {
                continue;
            }

            // The repository chooses which match comes next. It is asked again for each free
            // table, after the previous match has been saved as Called.
            var next = await repo.GetNextMatchToCallAsync(tournament.Id, ct);
            if (next is null)
            {
                // No match can be called right now — alert the organizer if matches still remain
                var matchesRemaining = tournament.Matches.Any(m =>
                    m.Status == TournamentMatchStatus.Scheduled ||
                    m.Status == TournamentMatchStatus.Called  ||
                    m.Status == TournamentMatchStatus.Active  ||
                    m.Status == TournamentMatchStatus.InProgress);

                if (matchesRemaining)
                {
                    push.SendTableFreeAlertAsync(tournament.OrganizerId, tournament.Id, tournament.Name, table, ct);
                }
                // The scan stops at the first free table with nothing to call, so at most one
                // table-free alert is sent per tournament per tick, and higher tables are not
                // checked.
                break;
            }

            // Assign and call
            log.LogInformation(
                "Auto-calling match {MatchId} to table {Table} in tournament {TournamentId}",
                next.Id, table, tournament.Id);

            // CallAttempts is counted here as well as in the no-show pass, and both count toward
            // the limit of two.
            next.TableNumber  = (byte)table;
            next.CalledAt     = DateTime.UtcNow;
            next.Status       = TournamentMatchStatus.Called;
            next.CallAttempts++;

            await repo.UpdateMatchAsync(next, ct);

            // Propagate to in-memory tournament so subsequent iterations see updated state
            var inMemMatch = tournament.Matches.FirstOrDefault(m => m.Id == next.Id);
            // Only TableNumber and Status are copied; CalledAt on the in-memory copy is left as it
            // was.
            if (inMemMatch is not null)
            {
                inMemMatch.TableNumber = next.TableNumber;
                inMemMatch.Status      = next.Status;
            }

            // Notify the two players
            var p1Name = next.Participant1?.Player?.GetDisplayName() ?? string.Empty;
            var p2Name = next.Participant2?.Player?.GetDisplayName() ?? string.Empty;

            // Each player is told whether their opponent plays the weak hand, so the flags are
            // swapped: player 1 gets weakP2 and player 2 gets weakP1. A missing participant counts
            // as not weak.
            var weakP2 = next.Participant2?.HandType == HandType.Weak;
            var weakP1 = next.Participant1?.HandType == HandType.Weak;

            // A side with no participant loaded gets no call notification.
            if (next.Participant1 is not null)
            {
                push.SendMatchCallNotificationAsync(
                    playerId: next.Participant1.PlayerId,
                    tournamentId: tournament.Id,
                    matchId: next.Id,
                    tournamentName: tournament.Name,
                    tableNumber: table,
                    opponentName: p2Name,
                    opponentPlaysWeakHand: weakP2,
                    cancellationToken: ct);
            }

            if (next.Participant2 is not null)
            {
                push.SendMatchCallNotificationAsync(
                    playerId: next.Participant2.PlayerId,
                    tournamentId: tournament.Id,
                    matchId: next.Id,
                    tournamentName: tournament.Name,
                    tableNumber: table,
                    opponentName: p1Name,
                    opponentPlaysWeakHand: weakP1,
                    cancellationToken: ct);
            }

            anyMatchCalled = true;
        }

        // One tournament_update push per timer tick to all participants + organizer
        if (anyMatchCalled)
        {
            // Recipients are the tournament's active participants plus the organizer, handed to
            // the debouncer with a MatchCall change instead of being pushed to directly.
            var participants = await repo.GetActiveParticipantsAsync(tournament.Id, ct);
            var recipients   = participants.Select(p => p.PlayerId).Append(tournament.OrganizerId).ToList();
            refreshDebouncer.Signal(tournament.Id, recipients, TournamentChange.MatchCall);
        }
    }

    /// <summary>
    /// Once all matches are completed, walkovers, or cancelled, notify the organizer
    /// (via FCM alert — not chat push) so they know to finish the tournament.
    /// Fires at most once per tournament (tracked by AllCompletedNotifiedAt).
    /// </summary>
    private static async Task ProcessAllCompleteNotificationAsync(
        TournamentModel tournament,
        ITournamentRepository repo,
        IFcmNotificationService push,
        ILogger log,
        CancellationToken ct)
    {
        // The stored timestamp makes this a one-time notice; it is set and saved at the end of
        // this method.
        if (tournament.AllCompletedNotifiedAt.HasValue) return;

        // All returns true on an empty match list, so a tournament with no matches also triggers
        // the notice.
        var allDone = tournament.Matches.All(m =>
            m.Status == TournamentMatchStatus.Completed ||
            m.Status == TournamentMatchStatus.Walkover  ||
            m.Status == TournamentMatchStatus.Cancelled);

        if (!allDone) return;

        log.LogInformation(
            "All matches completed in tournament {TournamentId}, notifying organizer",
            tournament.Id);

        push.SendNoShowAlertAsync(
            organizerId:    tournament.OrganizerId,
            tournamentId:   tournament.Id,
            tournamentName: tournament.Name,
            matchDescription: "Все матчи завершены. Проверьте результаты и нажмите «Завершить турнир».",
            cancellationToken: ct);

        // Saving the timestamp is what stops the notice from repeating on the next tick.
        tournament.AllCompletedNotifiedAt = DateTime.UtcNow;
        await repo.UpdateTournamentAsync(tournament, ct);
    }
}
