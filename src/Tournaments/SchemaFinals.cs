/*
 * Works out which final stages a tournament schema has and how each group's finishers are spread
 * over them. FinalsOf either returns the schema's own list or builds one from the schema's
 * defaults and its format flags. TypeForFinals maps such a list back to a catalog format name.
 * FinalsSplit and FinalPlaces both walk the list in order: each final that is not the rest final
 * claims up to its Take places, and the first rest final absorbs what remains.
 */
using ALDENO.Types;

namespace ALDENO.Tournaments;

public static class SchemaFinals
{
    public const int MaxFinals = 4;

    public static IReadOnlyList<TournamentFinal> FinalsOf(TournamentSchema schema)
    {
        // A non-empty list on the schema wins outright; the derived layouts below apply only when
        // it is null or empty.
        IReadOnlyList<TournamentFinal>? own = schema.Finals;
        if (own is not null && own.Count > 0)
        {
            return own;
        }

        // A zero in either setting means "unset": sets falls back to 3 and advance to 2.
        byte sets = schema.SetsBracket == 0 ? (byte)3 : schema.SetsBracket;
        byte advance = schema.Advance == 0 ? (byte)2 : schema.Advance;
        FormatFlags? flags = TournamentFormatCatalog.GetFlags(schema.Type);
        // Two-final and multi-final formats get either one bracket for everyone or a top-advance
        // bracket plus a rest bracket.
        if (flags is { Two: true } or { Multi: true })
        {
            return schema.AdvanceAll
                ? [new TournamentFinal { Kind = FinalKind.Bracket, Rest = true, Placement = PlacementMode.Third, Sets = sets }]
                :
                [
                    new TournamentFinal { Kind = FinalKind.Bracket, Take = advance, Placement = PlacementMode.Third, Sets = sets },
                    new TournamentFinal { Kind = FinalKind.Bracket, Rest = true, Placement = PlacementMode.None, Sets = sets },
                ];
        }

        bool rr = flags?.FinalRr == true;
        return
        [
            new TournamentFinal
            {
                Kind = rr ? FinalKind.RoundRobin : FinalKind.Bracket,
                Take = advance,
                Rest = schema.AdvanceAll,
                Placement = schema.Placement,
                Carry = schema.Carry,
                Sets = sets,
            },
        ];
    }

    public static string TypeForFinals(IReadOnlyList<TournamentFinal> finals)
    {
        // An empty or null list is treated as one default final, so the result is never empty.
        IReadOnlyList<TournamentFinal> list = finals is { Count: > 0 } ? finals : [new TournamentFinal()];
        if (list.Count == 1)
        {
            return list[0].Kind == FinalKind.RoundRobin ? TournamentFormatCatalog.GroupsFinalRR : TournamentFormatCatalog.GroupsBracket;
        }

        // Only exactly two brackets whose second is the rest final count as the two-finals format;
        // any other multi-final list is the multi format.
        return list.Count == 2 && list[0].Kind == FinalKind.Bracket && list[1].Kind == FinalKind.Bracket && list[1].Rest
            ? TournamentFormatCatalog.GroupsTwoFinals
            : TournamentFormatCatalog.GroupsMultiFinals;
    }

    public static FinalsSplitResult FinalsSplit(IReadOnlyList<int> sizes, TournamentSchema schema)
        => FinalsSplit(sizes, FinalsOf(schema));

    public static FinalsSplitResult FinalsSplit(IReadOnlyList<int> sizes, IReadOnlyList<TournamentFinal> finals)
    {
        // Only the first final with Rest set is the rest final; any later Rest final is handled
        // like a normal final through its Take.
        int restIndex = IndexOfRest(finals);
        List<int>[] buckets = new List<int>[finals.Count];
        for (int i = 0; i < finals.Count; i++)
        {
            buckets[i] = new List<int>(sizes.Count);
        }

        List<int> drop = new(sizes.Count);
        foreach (int size in sizes)
        {
            int total = 0;
            int[] counts = new int[finals.Count];
            for (int i = 0; i < finals.Count; i++)
            {
                if (i == restIndex)
                {
                    continue;
                }

                // Each normal final takes its Take, capped by what is left of this group and
                // floored at 0. With finals [Take 2, Rest] and group sizes [4, 5], this gives [2,
                // 2] for the first final, [2, 3] for the rest final, and no drop.
                int take = Math.Clamp(Math.Min(finals[i].Take, size - total), 0, size);
                counts[i] = take;
                total += take;
            }

            if (restIndex >= 0)
            {
                counts[restIndex] = Math.Max(0, size - total);
                total = size;
            }

            for (int i = 0; i < finals.Count; i++)
            {
                buckets[i].Add(counts[i]);
            }

            // Without a rest final, leftovers are dropped: [Take 2] on a group of 5 drops 3.
            drop.Add(Math.Max(0, size - total));
        }

        int[] totals = new int[finals.Count];
        for (int i = 0; i < finals.Count; i++)
        {
            totals[i] = buckets[i].Sum();
        }

        return new FinalsSplitResult(finals, restIndex, buckets, totals, drop, drop.Sum());
    }

    public static string FinalShort(int i, int count) => count switch
    {
        <= 1 => "финал",
        2 => i == 0 ? "основной" : "утешительный",
        3 => i == 0 ? "основной" : i == 1 ? "средний" : "утешительный",
        _ => i == 0 ? "основной" : i == count - 1 ? "утешительный" : $"финал {i + 1}",
    };

    public static int IndexOfRest(IReadOnlyList<TournamentFinal> finals)
    {
        for (int i = 0; i < finals.Count; i++)
        {
            if (finals[i].Rest)
            {
                return i;
            }
        }

        return -1;
    }

    public static PlaceSlice FinalPlaces(IReadOnlyList<TournamentFinal> finals, int i, int size)
    {
        int lo = 1;
        for (int j = 0; j < i; j++)
        {
            if (!finals[j].Rest)
            {
                // Each earlier normal final moves the first place forward by its Take, never past
                // size + 1. With [Take 2, Take 2, Rest] and size 5, final 1 covers places 3..4 and
                // the rest final covers 5..5, so N = 1.
                lo += Math.Min(finals[j].Take, Math.Max(0, size - lo + 1));
            }
        }

        int hi = finals[i].Rest ? size : Math.Min(lo + finals[i].Take - 1, size);
        return new PlaceSlice(lo, hi, Math.Max(0, hi - lo + 1));
    }

    public readonly record struct FinalsSplitResult(
        IReadOnlyList<TournamentFinal> Finals,
        int RestIndex,
        IReadOnlyList<int>[] Per,
        IReadOnlyList<int> Totals,
        IReadOnlyList<int> Drop,
        int DropTotal);

    public readonly record struct PlaceSlice(int Lo, int Hi, int N);
}
