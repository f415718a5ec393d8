using System;
using System.Collections.Generic;
using System.Linq;
using ALDENO.Types;

namespace ALDENO.Tournaments;

/// <summary>
/// Normalizes a user-authored <see cref="TournamentSchema"/> against the capability
/// catalog: clamps every knob into its range, rejects incoherent combinations, and
/// gates capabilities a format does not declare — falling back to the format's
/// default rather than silently executing an impossible shape.
///
/// This is the single source of truth for "what was chosen". Prep, generation and
/// evaluation all run through it, so the Schema panel and the API can never disagree
/// with what actually executes.
/// </summary>
public static class TournamentSchemaValidator
{
    public static SchemaValidationResult Validate(
        TournamentSchema? schema, int n, bool requireType = false, bool isPlan = false)
    {
        // A missing schema is not an error; it yields no schema and no errors.
        if (schema is null)
            return new SchemaValidationResult(null, Array.Empty<string>());

        var errors = new List<string>();

        // The type may normalize to null; the clamping below still runs so a sized plan keeps its
        // values.
        string? type = TournamentFormatCatalog.NormType(schema.Type);
        bool typeEmpty = type is null;
        if (typeEmpty)
        {
            if (requireType)
                errors.Add("Schema.Type is required at start.");
            // A ticket may be sized before the type is committed: ForN/Tables are the format
            // being *planned for*, so they are captured ahead of the pick. Nothing is normalized
            // off the type while it is empty.
        }
        else if (!TournamentFormatCatalog.IsKnown(type!))
        {
            errors.Add($"Schema.Type '{schema.Type}' is not a known format.");
        }

        if (n < 2) errors.Add("Participant count must be at least 2.");

        byte sets = (byte)Math.Clamp((int)schema.Sets, 1, 5);
        byte setsGroups = (byte)Math.Clamp((int)schema.SetsGroups, 1, 5);
        byte setsBracket = (byte)Math.Clamp((int)schema.SetsBracket, 1, 5);

        byte groupSize = (byte)Math.Clamp((int)schema.GroupSize, 3, 8);
        int maxCount = Math.Max(1, n / 2);
        // Group count is capped at half the participants, so 9 entrants allow at most 4 groups;
        // the cap never drops below 1.
        byte groupCount = (byte)Math.Clamp((int)schema.GroupCount, 1, maxCount);

        // The split is computed for at least two entrants, so an invalid count still yields sizes
        // for the final checks.
        int[] sizes = SchemaGeometry.GroupSplit(Math.Max(n, 2), schema.GroupBy, groupCount, groupSize);
        int smallestGroupSize = sizes.Length == 0 ? 2 : sizes.Min();
        // Advance stays below the smallest group, so at least one entrant per group is left out; a
        // smallest group of 4 allows 1 to 3. With no groups the split counts as 2, capping advance
        // at 1.
        byte advance = (byte)Math.Clamp((int)schema.Advance, 1, Math.Max(1, smallestGroupSize - 1));

        PlacementMode placement = GatePlacement(schema.Placement, type);

        // Flag-derived shape: keep what's declared, drop what isn't, fall back if empty.
        var flags = TournamentFormatCatalog.GetFlags(type ?? "");
        IReadOnlyList<TournamentFinal>? finals = null;
        // Finals are kept only for a format declaring groups; otherwise they are dropped to null.
        if (flags is { Groups: true } && schema.Finals is { Count: > 0 })
        {
            finals = NormalizeFinals(schema.Finals);
            // Once finals exist, the type is derived from them and replaces the chosen type.
            type = SchemaFinals.TypeForFinals(finals); // the final wins; type reads back as a label
            // A round-robin final that inherits only a *single* group has every one of its
            // pairings already played — the source competition. With carry on, the fold drops
            // those games and leaves nothing, so the final cannot be ranked or even navigated.
            // That shape arises by accident (schema restored before groups existed, or the
            // split collapses to one size) and the engine then *succeeds* in reporting the
            // final as a champion nobody could ever reach. Refuse it at save instead, rather
            // than ship a competition with an unplayable finals stage.
            RejectDegenerateRoundRobinFinals(finals, sizes, errors);
        }

        var normalized = new TournamentSchema
        {
            Type = type,
            Sets = sets,
            SetsGroups = setsGroups,
            SetsBracket = setsBracket,
            GroupBy = schema.GroupBy,
            GroupSize = groupSize,
            GroupCount = groupCount,
            Advance = advance,
            AdvanceAll = schema.AdvanceAll,
            Placement = placement,
            Seeding = schema.Seeding,
            Carry = schema.Carry,
            // ForN/Tables exist only while planning — an instance is sized by the registration
            // roster (and carries its table count on TournamentInstance). Letting them leak into
            // a committed schema made them decorative.
            ForN = isPlan ? schema.ForN : null,
            Tables = isPlan ? schema.Tables : null,
            Finals = finals
        };

        // The normalized schema is returned even when errors were collected, so callers must check
        // the errors themselves.
        return new SchemaValidationResult(normalized, errors);
    }

    // All-connected placement is kept only for a bracket format without the Two flag;
    // anywhere else it falls back to none.
    private static PlacementMode GatePlacement(PlacementMode placement, string? type)
    {
        if (placement != PlacementMode.AllConnected) return placement;
        var flags = TournamentFormatCatalog.GetFlags(type);
        // Requires a format with the Bracket flag and without Two; an unknown or empty type fails
        // this and falls back to none.
        bool allowed = flags is { Bracket: true, Two: false };
        return allowed ? PlacementMode.AllConnected : PlacementMode.None;
    }

    /// <summary>
    /// Reject a carried round-robin final whose ranking population collapses to a single
    /// group. Only that case is wrong on its face: a one-group final is genuinely nothing but
    /// games already played, so letting it through yields a completed tournament with no
    /// champion. A lone <i>advancer</i> into a final, by contrast, is legitimate and common
    /// — round-robin and partial carry make it so — so we key off the group count, not the
    /// carried-entrant count.
    /// </summary>
    private static void RejectDegenerateRoundRobinFinals(
        IReadOnlyList<TournamentFinal> finals, int[] sizes, List<string> errors)
    {
        var split = SchemaFinals.FinalsSplit(sizes, finals);
        for (int i = 0; i < finals.Count; i++)
        {
            if (finals[i].Kind != FinalKind.RoundRobin || !finals[i].Carry) continue;
            // Counts the groups that actually feed this final; empty shares are ignored.
            int populated = split.Per[i].Count(x => x > 0);
            // A final with fewer than two entrants is not flagged here, only one fed by several
            // entrants from a single group.
            if (split.Totals[i] >= 2 && populated <= 1)
                errors.Add(
                    $"Final {i + 1} is a carried round-robin fed by a single group — every pairing is " +
                    "already played in the group stage, so it has no games to rank. Split it across groups, " +
                    "disable carry, or use a bracket final.");
        }
    }

    // One pass over at most four finals: take→1..8, only the last rest may be true,
    // non-chained rungs carry no placement (placement is chained-only).
    private static IReadOnlyList<TournamentFinal> NormalizeFinals(IReadOnlyList<TournamentFinal> finals)
    {
        // Entries past the fourth are discarded.
        int n = Math.Min(finals.Count, SchemaFinals.MaxFinals);
        var outList = new List<TournamentFinal>(n);
        for (int i = 0; i < n; i++)
        {
            var src = finals[i];
            // Last refers to the last kept entry, so with six finals the fourth is the only one
            // allowed rest.
            bool last = i == n - 1;
            outList.Add(new TournamentFinal
            {
                Kind = src.Kind,
                Take = (byte)Math.Clamp((int)src.Take, 1, 8),
                Rest = src.Rest && last,
                Placement = src.Kind == FinalKind.Chained ? src.Placement : PlacementMode.None,
                Carry = src.Carry,
                Sets = (byte)Math.Clamp((int)src.Sets, 1, 5)
            });
        }
        return outList;
    }
}
