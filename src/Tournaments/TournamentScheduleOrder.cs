/*
 * Orders matches for a schedule: unfinished matches come first, sorted by status rank, table,
 * round and id, then finished matches (completed, walkover or cancelled) sorted newest first by
 * confirm date, or end time when it is absent. The input is read once so both filters see the same
 * matches.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Tournaments;

public static class TournamentScheduleOrder
{
    public static IReadOnlyList<TournamentMatchModel> OrderForSchedule(
        this IEnumerable<TournamentMatchModel> matches)
    {
        // Reuses an existing collection, otherwise enumerates once, so the two passes below never
        // re-run a lazy query.
        ICollection<TournamentMatchModel> materialized = matches as ICollection<TournamentMatchModel>
            ?? matches.ToList();

        IEnumerable<TournamentMatchModel> requeue = materialized
            .Where(m => !IsFinishedStatus(m.Status))
            .OrderBy(m => ScheduleStatusRank(m.Status))
            .ThenBy(m => m.TableNumber)
            .ThenBy(m => m.Round)
            .ThenBy(m => m.Id);

        IEnumerable<TournamentMatchModel> tail = materialized
            .Where(m => IsFinishedStatus(m.Status))
            .OrderByDescending(m => m.ConfirmDate ?? m.EndedAt)
            .ThenByDescending(m => m.Id);

        List<TournamentMatchModel> ordered = new List<TournamentMatchModel>();
        ordered.AddRange(requeue);
        ordered.AddRange(tail);
        return ordered;
    }

    private static bool IsFinishedStatus(TournamentMatchStatus status) =>
        status == TournamentMatchStatus.Completed
        || status == TournamentMatchStatus.Walkover
        || status == TournamentMatchStatus.Cancelled;

    private static int ScheduleStatusRank(TournamentMatchStatus status) =>
        status switch
        {
            TournamentMatchStatus.InProgress => 0,
            TournamentMatchStatus.Active => 1,
            TournamentMatchStatus.Called => 2,
            TournamentMatchStatus.Scheduled => 3,
            _ => 4
        };
}
