namespace ALDENO.Tournaments.Rttf;

/// <summary>Standard single-elimination bracket: smallest 2^k ≥ max(2, <paramref name="slots"/>) bracket size, OLYMPIC_ORDER
/// seeding of the first level, each pair of matches feeding its winners into one match of the next level, and the final
/// carrying the first two places.</summary>
public static class RttfSingleElimTemplate
{
    public static Template Build(int slots)
    {
        // Slots below 2 still yield a two-slot bracket; 5 slots round up to 8, so three slots
        // become byes.
        int bracket = RttfMath.NextPow2(Math.Max(2, slots));
        // Number of levels: 8 slots give 3 levels of 4, 2 and 1 matches.
        int logicalLaps = RttfMath.Log2(bracket);
        List<TemplateNode> nodes = [];
        List<TemplateNode>[] byLap = new List<TemplateNode>[logicalLaps];
        for (int i = 0; i < logicalLaps; i++)
        {
            byLap[i] = [];
        }
        int number = 1;

        // Level 1 by OLYMPIC_ORDER of the bracket slots.
        int[] seedsBySlot = RttfShortBracketTemplate.OlympicOrder(bracket);
        // Adjacent OLYMPIC_ORDER slots pair up, so slots 0 and 1 meet in match 1.
        for (int i = 0; i < bracket / 2; i++)
        {
            TemplateNode node = new()
            {
                Number = number++,
                Type = TemplateNodeTypes.Start,
                Seeding1 = seedsBySlot[2 * i],
                Seeding2 = seedsBySlot[(2 * i) + 1],
                Lap = 1,
                BandPlace = 1,
                BandLevel = -1,
            };
            nodes.Add(node);
            byLap[0].Add(node);
        }

        for (int level = 1; level < logicalLaps; level++)
        {
            // Each level halves the previous one, and since the bracket is a power of two the
            // count is always even until one match remains.
            for (int i = 0; i < byLap[level - 1].Count / 2; i++)
            {
                TemplateNode left = byLap[level - 1][2 * i];
                TemplateNode right = byLap[level - 1][(2 * i) + 1];
                TemplateNode node = new()
                {
                    Number = number++,
                    Type = TemplateNodeTypes.Round,
                    SrcNode1 = left.Number,
                    SrcNode2 = right.Number,
                    Lap = level + 1,
                    BandPlace = 1,
                    BandLevel = -1,
                };
                nodes.Add(node);
                byLap[level].Add(node);
                // Both source matches send their winner to the same node, which keeps the bracket
                // a binary tree.
                left.WinnerDestNode = node.Number;
                right.WinnerDestNode = node.Number;
            }
        }
        // The last level always holds exactly one node, the final, even for a two-slot bracket,
        // where it is also the only level-1 match.
        TemplateNode fin = byLap[logicalLaps - 1][0];
        fin.Type = TemplateNodeTypes.Final;
        fin.WinnerPlace = 1;
        fin.LooserPlace = 2;
        return new Template(nodes);
    }
}
