/*
 * Immutable record of one player's identity, city, birth year and rating, where only Guid must be
 * supplied and the other text fields default to empty.
 */
namespace ALDENO.Tournaments.Rttf;

public sealed record RttfPlayerInfo
{
    public required Guid Guid { get; init; }
    public string FamilyName { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Patronymic { get; init; } = string.Empty;
    public string ExternalId { get; init; } = string.Empty;
    public string City { get; init; } = string.Empty;
    public string BirthYear { get; init; } = string.Empty;
    public double CurrentRating { get; init; }
    /// <summary>
    /// Defaults to true, so a player counts as rated unless an initializer sets this to false.
    /// </summary>
    public bool IsRated { get; init; } = true;
}
