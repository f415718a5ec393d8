using System;
using System.Linq.Expressions;

namespace ALDENO.DataProviders.Statistics;

/// <summary>
/// Immutable per-player fields used for statistics. Only CreatedAt must be set; the others default
/// to false or null.
/// </summary>
public sealed record PlayerStatsProjection
{
    public required DateTime CreatedAt { get; init; }
    public bool IsEngaged { get; init; }
    public string? CountryCode { get; init; }
    public DateTime? FirstPlayedAt { get; init; }
    public DateTime? QualifiedAt { get; init; }
    public bool HasTournamentGame { get; init; }
    public bool HasPersonalGame { get; init; }
}
