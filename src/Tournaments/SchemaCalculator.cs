using ALDENO.Tournaments.Rttf;
using ALDENO.Types;

namespace ALDENO.Tournaments;

/// <summary>
/// Default schemas for the legacy tournament types and the size/duration estimate of a schema:
/// matches per stage, how many run at once on the given tables, the total time and the table count
/// that fits the target duration.
/// </summary>
public static class SchemaCalculator
{
    /// <summary>
    /// The schema a tournament of the legacy <paramref name="type"/> plays when none was chosen:
    /// every stage with <paramref name="sets"/> sets, groups of four with two advancing, a match for
    /// third place in brackets, every place played out in the consolation types.
    /// </summary>
    public static TournamentSchema DefaultSchemaFor(TournamentType type, int sets)
    {
        var setsByte = (byte)Math.Clamp(sets, 1, 5);
        return new TournamentSchema
        {
            Type = TournamentFormatCatalog.FromTournamentType(type),
            Sets = setsByte,
            SetsGroups = setsByte,
            SetsBracket = setsByte,
            GroupBy = GroupByMode.Size,
            GroupSize = 4,
            GroupCount = 2,
            Advance = 2,
            Placement = type switch
            {
                TournamentType.ConsolationShort or TournamentType.ConsolationMixed => PlacementMode.All,
                TournamentType.ConsolationLong => PlacementMode.AllConnected,
                _ => PlacementMode.Third,
            },
            Seeding = SeedingMode.Snake,
            Carry = true,
        };
    }

    /// <summary>
    /// Estimates a schema for <paramref name="n"/> participants on <paramref name="tables"/> tables.
    /// The recommended table count is the smallest that finishes within
    /// <paramref name="targetMinutes"/>, else the most tables the schema can use at once; null for a
    /// format played without tables (league).
    /// </summary>
    public static SchemaEstimate Estimate(int n, int tables, int targetMinutes, TournamentSchema schema, DateTime? start = null)
    {
        n = Math.Max(2, n);
        var stages = Stages(n, schema);
        var flags = TournamentFormatCatalog.GetFlags(schema.Type);
        bool noTables = flags is { Async: true };
        int cap = stages.Count == 0 ? 1 : Math.Max(1, stages.Max(s => s.Width));
        int usedTables = Math.Clamp(tables, 1, cap);

        int total = stages.Sum(s => Duration(s, usedTables));
        int? recommended = null;
        if (!noTables)
        {
            recommended = cap;
            for (int t = 1; t <= cap; t++)
            {
                if (stages.Sum(s => Duration(s, t)) <= targetMinutes)
                {
                    recommended = t;
                    break;
                }
            }
        }

        int matches = stages.Sum(s => s.Matches);
        int perPlayerMin = stages.Sum(s => s.PerPlayerMin);
        int perPlayerMax = stages.Sum(s => s.PerPlayerMax);
        int playMinutes = stages.Sum(s => (s.PerPlayerMin + s.PerPlayerMax) * SchemaGeometry.MatchMinutes(s.Sets) / 2);

        var warnings = new List<CalcWarning>();
        if (noTables)
        {
            warnings.Add(new CalcWarning("primary", CalcWarningCode.LeagueNoTables));
        }
        if (tables > cap)
        {
            warnings.Add(new CalcWarning("warning", CalcWarningCode.TablesOverCap, tables, cap));
        }
        if (total > 300)
        {
            warnings.Add(new CalcWarning("warning", CalcWarningCode.OverFiveHours, total));
        }

        return new SchemaEstimate
        {
            MatchCount = matches,
            TotalDurationMinutes = total,
            AverageWaitMinutes = Math.Max(0, total - playMinutes),
            RecommendedTablesCount = recommended,
            PerPlayerMin = perPlayerMin,
            PerPlayerMax = perPlayerMax,
            FinishTime = start?.AddMinutes(total),
            CapMaxTables = cap,
            Stages = stages.Select(s => new StageEstimate
            {
                Key = s.Key,
                Label = s.Key,
                Note = $"{s.Matches} matches",
                Matches = s.Matches,
                Sets = s.Sets,
                Rounds = s.Rounds,
                TablesUsed = Math.Min(usedTables, s.Width),
                DurationMinutes = Duration(s, usedTables),
            }).ToList(),
            Warnings = warnings,
            SchemaSummary = $"{matches} matches, {total} min, {recommended ?? usedTables} tables",
        };
    }

    /// <summary>Waves of matches on the tables times the match length; a stage waits for its rounds.</summary>
    private static int Duration(Stage stage, int tables)
    {
        if (stage.Matches == 0)
        {
            return 0;
        }

        int parallel = Math.Max(1, Math.Min(tables, stage.Width));
        int waves = Math.Max(stage.Rounds, (stage.Matches + parallel - 1) / parallel);
        return waves * SchemaGeometry.MatchMinutes(stage.Sets);
    }

    private static List<Stage> Stages(int n, TournamentSchema schema)
    {
        var flags = TournamentFormatCatalog.GetFlags(schema.Type) ?? TournamentFormatCatalog.GetFlags(TournamentFormatCatalog.RoundRobin)!.Value;
        byte sets = schema.Sets == 0 ? (byte)3 : schema.Sets;
        var stages = new List<Stage>();

        if (flags.Groups)
        {
            byte setsGroups = schema.SetsGroups == 0 ? sets : schema.SetsGroups;
            var sizes = SchemaGeometry.GroupSplit(n, schema.GroupBy, schema.GroupCount, schema.GroupSize);
            stages.Add(new Stage("groups", sizes.Sum(SchemaGeometry.C2), sizes.Max(SchemaGeometry.RrRounds),
                sizes.Sum(s => s / 2), setsGroups, sizes.Min() - 1, sizes.Max() - 1));

            var split = SchemaFinals.FinalsSplit(sizes, schema);
            for (int i = 0; i < split.Finals.Count; i++)
            {
                var final = split.Finals[i];
                int entrants = split.Totals[i];
                var stage = final.Kind == FinalKind.RoundRobin
                    ? RoundRobinStage($"final-{i + 1}", entrants, 1, final.Sets)
                    : BracketStage($"final-{i + 1}", entrants, final.Placement, final.Sets);
                stages.Add(stage);
            }

            return stages;
        }

        if (flags.Bracket)
        {
            byte setsBracket = schema.SetsBracket == 0 ? sets : schema.SetsBracket;
            stages.Add(BracketStage("bracket", n, schema.Placement, setsBracket));
            return stages;
        }

        stages.Add(RoundRobinStage("round-robin", n, Math.Max(1, flags.Rr), sets));
        return stages;
    }

    private static Stage RoundRobinStage(string key, int n, int cycles, byte sets) =>
        new(key, cycles * SchemaGeometry.C2(n), cycles * SchemaGeometry.RrRounds(n), n / 2, sets,
            cycles * Math.Max(0, n - 1), cycles * Math.Max(0, n - 1));

    private static Stage BracketStage(string key, int n, PlacementMode placement, byte sets)
    {
        if (n < 2)
        {
            return new Stage(key, 0, 0, 0, sets, 0, 0);
        }

        int size = RttfMath.NextPow2(n);
        int rounds = RttfMath.Log2(size);
        int matches = placement switch
        {
            PlacementMode.All or PlacementMode.AllConnected => size / 2 * rounds - (size - n),
            PlacementMode.Third when n >= 4 => n,
            _ => n - 1,
        };
        int perPlayerMin = placement is PlacementMode.All or PlacementMode.AllConnected ? rounds - 1 : 1;
        return new Stage(key, matches, rounds, n / 2, sets, Math.Max(1, perPlayerMin), rounds);
    }

    private sealed record Stage(string Key, int Matches, int Rounds, int Width, byte Sets, int PerPlayerMin, int PerPlayerMax);
}
