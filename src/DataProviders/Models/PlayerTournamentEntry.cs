/*
 * Holds one tournament in a player's history as an immutable object with init-only properties,
 * covering rating effect, placing, win-loss record and whether the event is external, live or
 * imported.
 */
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

public sealed class PlayerTournamentEntry
{
    public bool IsExternal { get; init; }
    public int TournamentId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Url { get; init; } = string.Empty;
    public DateTime Date { get; init; }
    public HandType Axis { get; init; }
    public int? RatingDelta { get; init; }
    public bool RatingNotApplied { get; init; }
    public bool IsLive { get; init; }
    /// <summary>
    /// A null rank means the entry has no final placing, so the summary leaves it out of the medal
    /// counts and the best placing.
    /// </summary>
    public int? Rank { get; init; }
    public int Size { get; init; }
    public string Place { get; init; }
    public int Wins { get; init; }
    public int Losses { get; init; }
    public DateTime? ImportedDate { get; init; }
}
