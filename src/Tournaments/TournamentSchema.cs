using ALDENO.Types;

namespace ALDENO.Tournaments;

/// <summary>
/// The chosen shape of a tournament (format, sets per stage, groups, finals), stored as JSON in
/// <c>TournamentModel.Schema</c> and <c>TournamentModel.Plan</c>. Zero in a byte knob means unset.
/// </summary>
public sealed record TournamentSchema
{
    /// <summary>Format key of <see cref="TournamentFormatCatalog"/>; null while not chosen.</summary>
    public string? Type { get; init; }
    public byte Sets { get; init; }
    public byte SetsGroups { get; init; }
    public byte SetsBracket { get; init; }
    public GroupByMode GroupBy { get; init; }
    public byte GroupSize { get; init; }
    public byte GroupCount { get; init; }
    public byte Advance { get; init; }
    public bool AdvanceAll { get; init; }
    public PlacementMode Placement { get; init; }
    public SeedingMode Seeding { get; init; }
    public bool Carry { get; init; }
    /// <summary>Planned participant count; kept only in a plan.</summary>
    public int? ForN { get; init; }
    /// <summary>Planned table count; kept only in a plan.</summary>
    public int? Tables { get; init; }
    public IReadOnlyList<TournamentFinal>? Finals { get; init; }
}

/// <summary>
/// The normalized schema and the errors found while normalizing it; valid when there are none.
/// </summary>
public sealed record SchemaValidationResult(TournamentSchema? Schema, IReadOnlyList<string> Errors)
{
    public bool IsValid => Errors.Count == 0;
}
