/*
 * Declares immutable result and settings shapes for tournaments: two estimate-style records, a
 * final-stage settings record with defaults, and a value struct of format flags, with no logic
 * beyond two count comparisons.
 */
using ALDENO.Types;

namespace ALDENO.Tournaments;

public record TournamentEstimate
{
    public int MatchCount { get; init; }

    public int TotalDurationMinutes { get; init; }

    public int AverageWaitMinutes { get; init; }

    public int RecommendedTablesCount { get; init; }
}

public record TableRecommendation
{
    public int CurrentTablesCount { get; init; }

    public int RecommendedTablesCount { get; init; }

    public int EstimatedRemainingMinutes { get; init; }

    /// <summary>
    /// If the two counts are equal, both this and ShouldRemoveTable are false, and they are never
    /// both true.
    /// </summary>
    public bool ShouldAddTable => RecommendedTablesCount > CurrentTablesCount;
    public bool ShouldRemoveTable => RecommendedTablesCount < CurrentTablesCount;
}

public sealed record TournamentFinal
{
    public FinalKind Kind { get; init; }

    /// <summary>
    /// Unset properties keep these defaults, so new TournamentFinal() has Take 2, Sets 3, Carry
    /// true and Placement Third.
    /// </summary>
    public byte Take { get; init; } = 2;

    public bool Rest { get; init; }

    public PlacementMode Placement { get; init; } = PlacementMode.Third;

    public bool Carry { get; init; } = true;

    public byte Sets { get; init; } = 3;
}

/// <summary>
/// Equality compares all seven values, and callers may omit Multi, which then defaults to false.
/// </summary>
public readonly record struct FormatFlags(int Rr, bool Groups, bool Bracket, bool Two, bool FinalRr, bool Async, bool Multi = false);
