/*
 * Turns a fixed bracket template into a filled bracket. Entry pairs are placed into the start
 * nodes, then each node is resolved in ascending number order. Byes and played results push
 * winners and losers into the slots of their destination nodes. Template links and places stay
 * fixed; only participants, result strings and the walkover flag change while resolving.
 */
namespace ALDENO.Tournaments.Rttf;

using System;
using System.Collections.Generic;
using System.Linq;
using ALDENO.Types;

public static class RttfBracketBuilder
{
    /// <summary>
    /// Copy of a template node: the link fields are init-only, and the participant and result
    /// fields are filled in while resolving; both results stay "0" for an unplayed or empty match.
    /// </summary>
    public sealed class BracketNode
    {
        public required int Number { get; init; }
        public required int Type { get; init; }
        public int? Seeding1 { get; init; }
        public int? Seeding2 { get; init; }
        public int? SrcNode1 { get; init; }
        public int? SrcNode2 { get; init; }
        public int? WinnerDestNode { get; init; }
        public int? LooserDestNode { get; init; }
        public int? WinnerPlace { get; init; }
        public int? LooserPlace { get; init; }

        public int? Participant1Id { get; set; }
        public int? Participant2Id { get; set; }
        public string Result1 { get; set; } = "0";
        public string Result2 { get; set; } = "0";
        public bool IsWalkover { get; set; }
    }

    public sealed record SubTree(int WinnerPlace, int LoosingLevel, IReadOnlyList<IReadOnlyList<int>> Laps);

    public sealed record BracketResult(IReadOnlyList<BracketNode> Nodes, IReadOnlyList<SubTree> SubTrees, int Slots);

    public readonly record struct MatchOutcome(int SetsA, int SetsB, bool IsWalkover);

    /// <summary>
    /// Build the RTTF enclassement bracket. entryPairs is the per-pair participant id list in
    /// slot order (both null where a bye falls). playedResult returns the actual outcome for
    /// a real match, or null when it has not been played yet.
    /// </summary>
    public static BracketResult Build(IReadOnlyList<(int? P1, int? P2)> entryPairs,
        Func<int, int, MatchOutcome?> playedResult, PlacementMode placement = PlacementMode.All)
    {
        // Gives at least two slots, even for an empty entry list, since each pair fills two slots.
        int slotCount = RttfMath.NextPow2(Math.Max(2, entryPairs.Count * 2));
        // Only AllConnected selects the long template; every other placement mode uses the short
        // one.
        Template template = placement == PlacementMode.AllConnected
            ? RttfLongBracketTemplate.Build(slotCount)
            : RttfShortBracketTemplate.Build(slotCount);

        List<BracketNode> nodes = template.Nodes.OrderBy(n => n.Number).Select(t => new BracketNode
        {
            Number = t.Number,
            Type = t.Type,
            Seeding1 = t.Seeding1,
            Seeding2 = t.Seeding2,
            SrcNode1 = t.SrcNode1,
            SrcNode2 = t.SrcNode2,
            WinnerDestNode = t.WinnerDestNode,
            LooserDestNode = t.LooserDestNode,
            WinnerPlace = t.WinnerPlace,
            LooserPlace = t.LooserPlace,
        }).ToList();

        Dictionary<int, BracketNode> byNumber = nodes.ToDictionary(n => n.Number);
        List<BracketNode> roots = nodes.Where(n => n.Type == TemplateNodeTypes.Start).OrderBy(n => n.Number).ToList();
        // Pairs go to start nodes in number order; extra pairs are dropped, and extra start nodes
        // stay empty.
        for (int i = 0; i < roots.Count && i < entryPairs.Count; i++)
        {
            roots[i].Participant1Id = entryPairs[i].P1;
            roots[i].Participant2Id = entryPairs[i].P2;
        }

        // Each node is resolved once, so its source nodes must carry lower numbers for their
        // players to arrive first; a lower-numbered destination would be resolved while still
        // empty.
        foreach (BracketNode node in nodes.OrderBy(n => n.Number))
        {
            Resolve(node, byNumber, playedResult);
        }

        // Builds one sub-tree per (BandPlace, BandLevel), holding node numbers split into laps in
        // ascending lap order, then sorts by losing level and winner place, both descending.
        List<SubTree> subTrees = template.Nodes
            .GroupBy(t => (t.BandPlace, t.BandLevel))
            .Select(g => new SubTree(g.Key.BandPlace, g.Key.BandLevel,
                g.GroupBy(t => t.Lap).OrderBy(l => l.Key)
                 .Select(l => (IReadOnlyList<int>)l.OrderBy(t => t.Number).Select(t => t.Number).ToList())
                 .ToList()))
            .OrderByDescending(s => s.LoosingLevel).ThenByDescending(s => s.WinnerPlace)
            .ToList();

        return new BracketResult(nodes, subTrees, slotCount);
    }

    /// <summary>
    /// A lone participant wins by bye, and an empty node is skipped. A full node advances only once
    /// playedResult returns an outcome, so an unplayed match leaves its destinations waiting.
    /// </summary>
    private static void Resolve(BracketNode n, Dictionary<int, BracketNode> byNumber,
        Func<int, int, MatchOutcome?> playedResult)
    {
        int? a = n.Participant1Id;
        int? b = n.Participant2Id;
        if (a.HasValue && !b.HasValue)
        {
            n.Result1 = "W";
            n.Result2 = "L";
            Advance(n, a, null, byNumber);
            return;
        }
        if (!a.HasValue && b.HasValue)
        {
            n.Result1 = "L";
            n.Result2 = "W";
            Advance(n, b, null, byNumber);
            return;
        }
        if (!a.HasValue && !b.HasValue)
        {
            return;
        }
        MatchOutcome? played = playedResult(a!.Value, b!.Value);
        if (played is null)
        {
            return;
        }
        bool aWins;
        if (played.Value.IsWalkover)
        {
            // Ties, such as 0-0 on a walkover, go to participant 1.
            aWins = played.Value.SetsA >= played.Value.SetsB;
            n.Result1 = aWins ? "W" : "L";
            n.Result2 = aWins ? "L" : "W";
            n.IsWalkover = true;
        }
        else
        {
            // For example, 3-1 stores "3" and "1", and participant 1 advances.
            n.Result1 = played.Value.SetsA.ToString();
            n.Result2 = played.Value.SetsB.ToString();
            aWins = played.Value.SetsA >= played.Value.SetsB;
        }
        Advance(n, aWins ? a : b, aWins ? b : a, byNumber);
    }

    private static void Advance(BracketNode n, int? winner, int? loser, Dictionary<int, BracketNode> byNumber)
    {
        if (n.WinnerDestNode is int w && byNumber.TryGetValue(w, out BracketNode? wd))
        {
            FillOpenSlot(wd, n.Number, winner);
        }
        // A null loser, as after a bye, leaves the loser destination untouched.
        if (n.LooserDestNode is int l && byNumber.TryGetValue(l, out BracketNode? ld) && loser.HasValue)
        {
            FillOpenSlot(ld, n.Number, loser);
        }
    }

    /// <summary>
    /// The slot is the one whose source link points back to the finished node; if neither does, the
    /// player is not placed.
    /// </summary>
    private static void FillOpenSlot(BracketNode dest, int fromNodeNumber, int? player)
    {
        if (dest.SrcNode1 == fromNodeNumber)
        {
            dest.Participant1Id = player;
        }
        else if (dest.SrcNode2 == fromNodeNumber)
        {
            dest.Participant2Id = player;
        }
    }
}
