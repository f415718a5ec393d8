using System;
using System.Collections.Generic;
using System.Linq;

namespace ALDENO.Tournaments.Rttf;

/// <summary>
/// Seeded bracket layout in which every place is played out.
///
/// A (sub)bracket covering places starting at <c>topPlace</c> consists of
/// winner rounds that halve the field until one game is left. That last game
/// is the final of the (sub)bracket: its winner takes <c>topPlace</c> and its
/// loser takes <c>topPlace + 1</c>.
///
/// The losers of every round with at least two games form a child
/// (sub)bracket that starts at <c>topPlace</c> plus the number of games in that round.
/// </summary>
public static class RttfShortBracketTemplate
{
    /// <summary>
    /// Build the template for <paramref name="slots"/> qualified slots,
    /// rounded up to the next power of two.
    /// </summary>
    public static Template Build(int slots)
    {
        // Fewer than two slots still yields one game, and the size must be a power of two because
        // each winner round halves the field.
        var size = RttfMath.NextPow2(Math.Max(2, slots));

        var nodes = new List<TemplateNode>();
        var nextNumber = 1;

        // Each entry is "build a (sub)bracket covering [topPlace, topPlace + sizeRounded)".
        var queue = new Queue<PendingBracket>();
        queue.Enqueue(new PendingBracket(size, 1, -1, OlympicOrder(size), null));

        while (queue.Count > 0)
        {
            var next = new List<PendingBracket>();
            // Laying out brackets with the highest top place first numbers the games for lower
            // places before those for higher places within each wave; the wave itself only ends
            // when no child brackets remain.
            foreach (var bracket in queue.OrderByDescending(b => b.TopPlace))
            {
                next.AddRange(LayoutBracket(bracket, nodes, ref nextNumber));
            }
            queue = new Queue<PendingBracket>(next);
        }

        return new Template(nodes);
    }

    /// <summary>
    /// Lays out exactly one (sub)bracket and returns the child
    /// (sub)brackets that still need to be laid out (if any).
    /// </summary>
    private static List<PendingBracket> LayoutBracket(PendingBracket bracket, List<TemplateNode> nodes, ref int nextNumber)
    {
        var size = bracket.Size;
        // For size 8 this gives 3 winner rounds: 4, 2 and 1 games.
        var steps = RttfMath.Log2(size); // number of winner rounds

        // ---- Round 1 ----
        var laps = new List<TemplateNode>[steps];
        for (var i = 0; i < steps; i++) laps[i] = new List<TemplateNode>();

        for (var i = 0; i < size / 2; i++)
        {
            TemplateNode node;
            // Only the main bracket has seeds; child brackets instead take their entrants from the
            // losers of a parent round.
            if (bracket.Seeds != null)
            {
                node = new TemplateNode
                {
                    Number = nextNumber++,
                    Type = TemplateNodeTypes.Start,
                    Seeding1 = bracket.Seeds[2 * i],
                    Seeding2 = bracket.Seeds[2 * i + 1],
                    Lap = 1,
                    BandPlace = bracket.TopPlace,
                    BandLevel = bracket.Level
                };
            }
            else
            {
                // Adjacent feeder games are paired, so losers from neighbouring games in the
                // parent round meet each other.
                var a = bracket.Feeders![2 * i];
                var b = bracket.Feeders[2 * i + 1];

                node = new TemplateNode
                {
                    Number = nextNumber++,
                    Type = TemplateNodeTypes.Round,
                    SrcNode1 = a.Number,
                    SrcNode2 = b.Number,
                    Lap = 1,
                    BandPlace = bracket.TopPlace,
                    BandLevel = bracket.Level
                };

                a.LooserDestNode = node.Number;
                b.LooserDestNode = node.Number;
            }

            nodes.Add(node);
            laps[0].Add(node);
        }

        // ---- Rounds 2..steps : winner rounds inside the (sub)bracket ----
        for (var lap = 1; lap < steps; lap++)
        {
            for (var i = 0; i < laps[lap - 1].Count / 2; i++)
            {
                var left = laps[lap - 1][2 * i];
                var right = laps[lap - 1][2 * i + 1];

                var node = new TemplateNode
                {
                    Number = nextNumber++,
                    Type = TemplateNodeTypes.Round,
                    SrcNode1 = left.Number,
                    SrcNode2 = right.Number,
                    Lap = lap + 1,
                    BandPlace = bracket.TopPlace,
                    BandLevel = bracket.Level
                };

                nodes.Add(node);
                laps[lap].Add(node);

                left.WinnerDestNode = node.Number;
                right.WinnerDestNode = node.Number;
            }
        }

        // ---- The FINAL of the (sub)bracket ----
        var finalNode = laps[steps - 1][0];
        // The last round always has exactly one game, since the size is a power of two.
        finalNode.Type = TemplateNodeTypes.Final;
        finalNode.WinnerPlace = bracket.TopPlace;
        finalNode.LooserPlace = bracket.TopPlace + 1;

        // ---- Child (sub)brackets (the loser rounds) ----
        var pending = new List<PendingBracket>();

        for (var lap = 0; lap < steps; lap++)
        {
            var count = laps[lap].Count;
            // A one-game round is the final, whose loser already receives topPlace + 1.
            if (count < 2)
                continue;

            // With 8 players starting at place 1, the 4 first-round losers play for places 5..8
            // and the 2 semi-final losers play for places 3..4.
            var childTopPlace = bracket.TopPlace + count;
            // Each level below the parent is one lower, so the main bracket is -1 and its children
            // are -2.
            pending.Add(new PendingBracket(count, childTopPlace, bracket.Level - 1, null, laps[lap]));
        }

        return pending;
    }

    /// <summary>
    /// Olympic draw ordering for a bracket of the requested (already power-of-2)
    /// size. (1, N, N/2+1, N/2, ...) and so on recursively.
    /// </summary>
    public static int[] OlympicOrder(int size)
    {
        // Each pass doubles the order and keeps every pair's sum equal to order + 1, so for 8 the
        // result is 1,8,5,4,3,6,7,2.
        var order = 2;
        var nums = new[] { 1, 2 };

        while (nums.Length < size)
        {
            order *= 2;
            var opposite = order + 1;
            var next = new int[order];

            var j = 0;
            for (var i = 0; i < nums.Length; i += 2)
            {
                var left = nums[i];
                var right = nums[i + 1];

                next[j++] = left;
                // A seed meets the seed from the opposite end of the new range, so the top two
                // seeds can only meet in the final.
                next[j++] = opposite - left;
                next[j++] = opposite - right;
                next[j++] = right;
            }

            nums = next;
        }

        return nums;
    }

    private sealed record PendingBracket(int Size, int TopPlace, int Level, int[]? Seeds, List<TemplateNode>? Feeders);
}
