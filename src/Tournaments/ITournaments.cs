namespace ALDENO.Tournaments;

/// <summary>
/// Per-stage estimate for the schema-summary panel. One row per stage
/// (Einteilige-Endrunde round / Vorrunde group / Vorrunde knockout-round /
/// Endrunde knockout-round / Endrunde Gruppe N) of the chosen schema.
/// </summary>
public sealed record StageEstimate
{
    /// <summary>
    /// Stage discriminator: "einteilig" | "vorrunde" | "special-schedule" |
    /// "endrunde" | "endrunde-gruppe-1" | "endrunde-gruppe-2" | ... .
    /// The UI uses this to pick the stage-badge colour and select the
    /// matching Gruppe tab when the user clicks a row.
    /// </summary>
    public string Key { get; init; } = string.Empty;

    /// <summary>Human-readable stage label (e.g. "1. Vorrundenrunde", "Endrunde Gruppe 2").</summary>
    public string Label { get; init; } = string.Empty;

    /// <summary>Match-count + in-stage detail (e.g. "12 Matches in 3 Runden, ca. 190 Minuten").</summary>
    public string Note { get; init; }

    public int Matches { get; init; }
    public int Sets { get; init; }
    public int Rounds { get; init; }
    public int TablesUsed { get; init; }
    public int DurationMinutes { get; init; }
}

/// <summary>
/// Lightweight warning record returned by <see cref="ITournamentCalculator"/>.
/// Each warning carries a short tone keyword ("primary" or "warning") which
/// the UI maps to a Bootstrap alert colour, plus a warning code and the
/// arguments used to build its text.
/// </summary>
public readonly record struct CalcWarning(string Tone, CalcWarningCode Code, params object[] Args);

/// <summary>
/// Result of <see cref="ITournamentCalculator.EstimateBySchema"/> — everything
/// the schema-summary panel and the simulation modal need to show the user
/// for one chosen schema + player count + tables cap combination.
/// </summary>
public sealed record SchemaEstimate
{
    /// <summary>
    /// Totals for the whole schema; the per-stage figures are in Stages.
    /// </summary>
    public int MatchCount { get; init; }
    public int TotalDurationMinutes { get; init; }
    public int AverageWaitMinutes { get; init; }
    /// <summary>
    /// Nullable, so having no recommendation stays distinct from recommending zero tables.
    /// </summary>
    public int? RecommendedTablesCount { get; init; }

    public int PerPlayerMin { get; init; }
    public int PerPlayerMax { get; init; }

    /// <summary>
    /// Null means no finish time was set; check before formatting it.
    /// </summary>
    public DateTime? FinishTime { get; init; }

    public int CapMaxTables { get; init; }

    /// <summary>
    /// Both lists default to empty, so consumers can iterate them without a null check. Record
    /// equality compares the list references, not their items, so two estimates with identical
    /// stages still differ unless they share the same lists.
    /// </summary>
    public IReadOnlyList<StageEstimate> Stages { get; init; } = [];
    public IReadOnlyList<CalcWarning> Warnings { get; init; } = [];

    /// <summary>Pre-joined "X Matches, ca Y Std, N Tische" string.</summary>
    public string SchemaSummary { get; init; } = string.Empty;
}
