using System.Collections.Generic;
using System.Linq;

namespace ALDENO.Tournaments.Rttf;

/// <summary>
/// Builds the RTTF lower bracket template, in which every place is played out.
///
/// Shape: the main bracket plays for places one and two; a band for third place and below is fed
/// by the losers of the main bracket's laps before the final. Every band in turn gets one child
/// band for the losers of each of its laps but the last, recursively. Node numbers are handed out
/// band by band in breadth-first order; winners advance within their own band, losers drop to a
/// child band.
/// </summary>
public static class RttfLongBracketTemplate
{
    /// <summary>Builds the lower template for <paramref name="slots"/> slots (rounded up to a power of two).</summary>
    public static Template Build(int slots)
    {
        // Fewer than two slots still build a two-slot bracket; 5 slots become 8, giving main laps
        // of 4, 2 and 1 matches.
        int size = RttfMath.NextPow2(System.Math.Max(2, slots));
        var nodes = new List<TemplateNode>();
        int nextNumber = 1;

        TemplateNode New(int type, Band band)
        {
            var node = new TemplateNode
            {
                Number = nextNumber++, Type = type, BandPlace = band.TopPlace, BandLevel = band.Level,
            };
            nodes.Add(node);
            return node;
        }

        // Level -1 marks the main bracket; the third-place band is -2 and each child band one
        // level deeper, which together with TopPlace identifies a band when wiring winners and
        // losers.
        var main = new Band { TopPlace = 1, Level = -1, Feeders = System.Array.Empty<int>(), IsMain = true, Seeds = RttfShortBracketTemplate.OlympicOrder(size) };
        int[] mainSizes = MainLapSizes(size);
        // A two-slot bracket has only the final, so no band for third place is created.
        if (mainSizes.Length > 1)
        {
            // The losers of every main lap before the final play on for third place and below.
            var third = new Band { TopPlace = 3, Level = -2, Feeders = mainSizes[..^1] };
            main.Children.Add(third);
            AddChildren(third);
        }

        // Breadth-first order, main first.
        var order = new List<Band>();
        var queue = new Queue<Band>();
        queue.Enqueue(main);
        while (queue.Count > 0)
        {
            var band = queue.Dequeue();
            order.Add(band);
            foreach (var child in band.Children)
            {
                queue.Enqueue(child);
            }
        }

        // Create laps and lap nodes, band by band, first lap first.
        foreach (var band in order)
        {
            foreach (int lapSize in band.LapSizes())
            {
                var lapNodes = new List<TemplateNode>(lapSize);
                for (int i = 0; i < lapSize; i++)
                {
                    lapNodes.Add(New(TemplateNodeTypes.Round, band));
                }

                band.Laps.Add(lapNodes);
            }

            if (band.IsMain)
            {
                // First-round main matches take seeded players directly and are typed 0; every
                // other match starts as type 2.
                foreach (var node in band.Laps[0])
                {
                    node.Type = TemplateNodeTypes.Start;
                }
            }

            var lastLap = band.Laps[^1];
            // The last lap holds a single match, whose winner takes the band's top place and loser
            // the next one.
            var root = lastLap[0];
            root.Type = TemplateNodeTypes.Final;
            root.WinnerPlace = band.TopPlace;
            root.LooserPlace = band.TopPlace + 1;
        }

        // Connections, and which streams feed each band.
        if (main.Children.Count > 0)
        {
            // 3-4 is fed by every main lap but the final.
            var third = main.Children[0];
            for (int lap = 0; lap < main.Laps.Count - 1; lap++)
            {
                third.FeederStreams.Add(main.Laps[lap].Select(n => n.Number).ToArray());
            }

            AssignChildStreams(third);
        }

        var seedsOf = main.Seeds;
        // Olympic order has two seeds per first-round match, so match i takes seeds 2i and 2i+1.
        for (int i = 0; i < main.Laps[0].Count; i++)
        {
            main.Laps[0][i].Seeding1 = seedsOf[2 * i];
            main.Laps[0][i].Seeding2 = seedsOf[(2 * i) + 1];
        }

        for (int lap = 1; lap < main.Laps.Count; lap++)
        {
            var previous = main.Laps[lap - 1];
            for (int i = 0; i < main.Laps[lap].Count; i++)
            {
                main.Laps[lap][i].SrcNode1 = previous[2 * i].Number;
                main.Laps[lap][i].SrcNode2 = previous[(2 * i) + 1].Number;
            }
        }

        foreach (var band in order)
        {
            if (!band.IsMain)
            {
                WireLadder(band);
            }
        }

        // Winner and loser destinations: a source in the same band sends its winner here, a source
        // in another band its loser.
        var byNumber = nodes.ToDictionary(n => n.Number);
        foreach (var node in nodes)
        {
            // A source in the same band and level is a winner feed; any other source must come
            // from a parent band, so its loser drops here.
            foreach (int? src in new[] { node.SrcNode1, node.SrcNode2 })
            {
                if (!src.HasValue)
                {
                    continue;
                }

                var feeder = byNumber[src.Value];
                // Both band place and level are compared because neither alone is unique across
                // bands.
                if (feeder.BandLevel == node.BandLevel && feeder.BandPlace == node.BandPlace)
                {
                    feeder.WinnerDestNode = node.Number;
                }
                else
                {
                    feeder.LooserDestNode = node.Number;
                }
            }
        }

        AssignLaps(order);

        return new Template(nodes);
    }

    /// <summary>Lap sizes of the main bracket: every lap down to the root.</summary>
    private static int[] MainLapSizes(int size)
    {
        int log = RttfMath.Log2(size);
        var sizes = new int[log];
        for (int i = 0; i < log; i++)
        {
            // For size 8 this gives 4, 2, 1: each lap halves, ending with the final.
            sizes[i] = size / (1 << (i + 1));
        }

        return sizes;
    }

    /// <summary>
    /// Lap sizes of a minus-bracket band from the stream sizes fed into it (largest first): the
    /// first stream is halved into the first lap; a further stream matching the current lap size
    /// adds a lap of that size, otherwise the lap halves, down to a single match.
    /// </summary>
    private static int[] ConnectedLapSizes(int[] feeders)
    {
        var sizes = new List<int>();
        // The first stream is paired off, so a stream of 4 losers makes a first lap of 2 matches.
        int size = feeders[0] / 2;
        sizes.Add(size);
        int f = 1;
        // Loops until one match is left and every stream is used; for feeders [4, 2, 1] this
        // yields 2, 2, 1, 1.
        while (size > 1 || f < feeders.Length)
        {
            // A stream is absorbed only when its size equals the current lap, each new player
            // meeting one previous winner.
            if (f < feeders.Length && feeders[f] == size)
            {
                sizes.Add(size);
                f++;
            }
            else
            {
                size /= 2;
                sizes.Add(size);
            }
        }

        return sizes.ToArray();
    }

    /// <summary>Lays out the minus-bracket children of a band, recursively.</summary>
    private static void AddChildren(Band band)
    {
        // One child per lap but the last, fed by that lap's losers; the band's places are followed
        // by the children's, the earliest lap's child taking the lowest places.
        int[] laps = band.LapSizes()[..^1];
        // Places below the band's two start after the losers of all its earlier laps; with laps
        // [2, 1] and top place 3, children take places 7 and 5.
        int childTop = band.TopPlace + 2 + laps.Sum();
        foreach (int f in laps)
        {
            // Walking laps first to last while stepping down puts the earliest lap's losers on the
            // lowest places.
            childTop -= f;
            band.Children.Add(new Band { TopPlace = childTop, Level = band.Level - 1, Feeders = [f] });
        }

        foreach (var child in band.Children)
        {
            AddChildren(child);
        }
    }

    /// <summary>Feeds each child band with the nodes of its parent's lap of the same index, recursively.</summary>
    private static void AssignChildStreams(Band band)
    {
        for (int i = 0; i < band.Children.Count; i++)
        {
            // Child i was created for parent lap i, so its losers are this lap's nodes.
            band.Children[i].FeederStreams.Add(band.Laps[i].Select(n => n.Number).ToArray());
            AssignChildStreams(band.Children[i]);
        }
    }

    /// <summary>
    /// Wires a minus-bracket band's ladder. The first lap pairs up the band's first stream. Every
    /// later lap takes the next stream if its size equals the previous lap's, pairing it (reversed
    /// every other time) against the previous lap's winners; otherwise every match draws both
    /// players from two matches of the previous lap.
    /// </summary>
    private static void WireLadder(Band band)
    {
        var laps = band.Laps;
        var feeders = band.FeederStreams[0];
        for (int i = 0; i < laps[0].Count; i++)
        {
            laps[0][i].SrcNode1 = feeders[2 * i];
            laps[0][i].SrcNode2 = feeders[(2 * i) + 1];
        }

        int nextStream = 1;
        int reversals = 0;
        for (int lap = 1; lap < laps.Count; lap++)
        {
            var current = laps[lap];
            var previous = laps[lap - 1];
            // This mirrors ConnectedLapSizes: a stream equal to the previous lap's size means the
            // lap was added for that stream.
            if (nextStream < band.FeederStreams.Count && band.FeederStreams[nextStream].Length == previous.Count)
            {
                reversals++;
                int[] stream = band.FeederStreams[nextStream];
                // Reversing every other merged stream keeps losers from meeting the same opponents
                // again right away.
                if (reversals % 2 == 1)
                {
                    stream = stream.Reverse().ToArray();
                }

                for (int i = 0; i < current.Count; i++)
                {
                    current[i].SrcNode1 = stream[i];
                    current[i].SrcNode2 = previous[i].Number;
                }

                nextStream++;
            }
            else
            {
                for (int i = 0; i < current.Count; i++)
                {
                    current[i].SrcNode1 = previous[2 * i].Number;
                    current[i].SrcNode2 = previous[(2 * i) + 1].Number;
                }
            }
        }
    }

    /// <summary>Numbers every band's laps from one, first lap first.</summary>
    private static void AssignLaps(List<Band> order)
    {
        foreach (var band in order)
        {
            for (int lap = 0; lap < band.Laps.Count; lap++)
            {
                foreach (var node in band.Laps[lap])
                {
                    node.Lap = lap + 1;
                }
            }
        }
    }

    private sealed class Band
    {
        /// <summary>A main bracket — its seeds are set explicitly.</summary>
        public bool IsMain { get; init; }

        /// <summary>The main bracket's seed order.</summary>
        public int[]? Seeds { get; init; }

        /// <summary>Place the winner of the band's root match takes.</summary>
        public required int TopPlace { get; init; }

        /// <summary>Depth of the band, -1 for the main bracket.</summary>
        public required int Level { get; init; }

        /// <summary>Sizes of the streams feeding the band, largest first; a main bracket has none.</summary>
        public required int[] Feeders { get; init; }

        /// <summary>
        /// Child i holds the losers of lap i; for the main bracket the single child is the
        /// third-place band.
        /// </summary>
        public List<Band> Children { get; } = [];

        /// <summary>The nodes of every lap, first lap first, the root last.</summary>
        public List<List<TemplateNode>> Laps { get; } = [];

        /// <summary>Node numbers of the streams feeding the band.</summary>
        public List<int[]> FeederStreams { get; } = [];

        public int[] LapSizes()
        {
            if (!this.IsMain)
            {
                return ConnectedLapSizes(this.Feeders);
            }

            // The main bracket has no feeders, so its laps come from the seed count.
            return MainLapSizes(this.Seeds!.Length);
        }
    }
}
