/*
 * Builds venue text for a tournament, trimming values and turning blank ones into null: a name, an
 * address that falls back from the venue's place to the tournament's own, and both joined.
 */
namespace ALDENO.Tournaments;

using System.Linq;
using ALDENO.DataProviders.Models;

public static class TournamentPlace
{
    public static string Name(TournamentModel tournament)
    {
        return NullIfBlank(tournament.Venue?.Name);
    }

    public static string Address(TournamentModel tournament)
    {
        return NullIfBlank(tournament.Venue?.Place) ?? NullIfBlank(tournament.Place);
    }

    public static string Line(TournamentModel tournament)
    {
        var line = string.Join(", ", new[] { Name(tournament), Address(tournament) }.Where(s => s != null));
        // With neither part set, the line is null rather than empty.
        return line.Length > 0 ? line : null;
    }

    private static string NullIfBlank(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
