using ALDENO.DataProviders.Models;

namespace ALDENO.Tournaments;

/// <summary>
/// Formats tournament times for messages.
/// </summary>
public static class TournamentTimeFormatter
{
    /// <summary>
    /// The start as the organizer's wall-clock time: StartDate (UTC) shifted by
    /// StartDateUtcOffsetMinutes; empty when there is no start date.
    /// </summary>
    public static string FormatStart(TournamentModel tournament)
    {
        if (tournament.StartDate is not { } start)
        {
            return string.Empty;
        }

        var local = start.AddMinutes(tournament.StartDateUtcOffsetMinutes ?? 0);
        return local.ToString("dd.MM.yyyy HH:mm");
    }
}
