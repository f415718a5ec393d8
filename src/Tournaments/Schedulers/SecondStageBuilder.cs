/*
 * Builds the finals that follow a group stage and finds the group-stage pairs that carrying
 * round-robin finals need not replay. Build collects each group's members from the group-round
 * matches and ranks them with RankGroup. It asks SchemaFinals.FinalsSplit how many ranks of each
 * group enter each final, fills each field rank tier by rank tier, and generates a round robin or
 * a bracket for it. Every final after the first is moved into the lower bracket with shifted
 * places. CarryOverPairs reads an already generated tournament: it splits the terminal
 * lower-bracket pairings into connected fields and gives them, strongest first, to the round-robin
 * finals in turn.
 */
namespace ALDENO.Tournaments.Schedulers;

using System.Linq;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

/// <summary>
/// Seeds the finals from the group standings, as the tournament schema splits them.
/// </summary>
public static class SecondStageBuilder
{
    /// <summary>
    /// The group-stage pairs that round-robin finals with carry-over need not replay.
    /// The last open lower-bracket matches are split into connected components and
    /// ordered by their best rating. Each carrying round-robin final takes the pairs
    /// that met in the group stage within the component of its turn.
    /// </summary>
    public static HashSet<(int, int)> CarryOverPairs(TournamentModel tournament)
    {
        // The empty set is returned on every early exit: no schema, a format without groups, no
        // carrying round-robin final, or no qualifying matches.
        HashSet<(int, int)> pairs = [];
        TournamentSchema? schema = tournament.Schema;
        if (schema is null)
        {
            return pairs;
        }

        // A schema with no type is treated as the GroupsBracket format.
        FormatFlags? flags = TournamentFormatCatalog.GetFlags(schema.Type ?? TournamentFormatCatalog.GroupsBracket);
        if (!flags.HasValue || !flags.Value.Groups)
        {
            return pairs;
        }

        IReadOnlyList<TournamentFinal> finals = SchemaFinals.FinalsOf(schema);
        if (!finals.Any(f => f.Kind == FinalKind.RoundRobin && f.Carry))
        {
            return pairs;
        }

        // Only lower-bracket matches past round zero with both participants, no awarded place and
        // no follow-up match in either direction qualify; participants linked by a chain of them
        // form one field.
        List<TournamentMatchModel> lowerGroupPairs = tournament.Matches
            .Where(m => m.Round > 0 && m.Bracket == BracketKind.Lower && m.PlaceAwarded is null
                        && m.NextMatchId is null && m.LoserNextMatchId is null
                        && m.Participant1Id is not null && m.Participant2Id is not null)
            .ToList();
        if (lowerGroupPairs.Count == 0)
        {
            return pairs;
        }

        List<HashSet<int>> components = ConnectedComponents(lowerGroupPairs);
        Dictionary<int, TournamentParticipantModel> participantById = tournament.Participants
            .Where(p => p.RemovedAt is null)
            .ToDictionary(p => p.Id);
        // Fields are ordered by the best rating among their members, and participants missing or
        // removed count as int.MinValue; ties go to the smallest id, so {3,7} rated 1500/1600 and
        // {2,9} rated 1600/1400 give {2,9} first.
        List<HashSet<int>> orderedComponents = components
            .OrderByDescending(c => c.Max(id => participantById.TryGetValue(id, out TournamentParticipantModel? p) ? BracketBuilder.ParticipantRating(p) : int.MinValue))
            .ThenBy(c => c.Min())
            .ToList();
        // The index advances for every round-robin final, carrying or not, so the n-th round-robin
        // final maps to the n-th field; bracket finals do not advance it.
        int componentIndex = 0;
        foreach (TournamentFinal final in finals)
        {
            if (final.Kind != FinalKind.RoundRobin)
            {
                continue;
            }

            // Once the fields run out, later carrying finals contribute no pairs.
            if (!final.Carry || componentIndex >= orderedComponents.Count)
            {
                componentIndex++;
                continue;
            }

            HashSet<int> component = orderedComponents[componentIndex];
            foreach (TournamentMatchModel match in tournament.Matches)
            {
                // Only group-round matches count, and Key stores (5,2) and (2,5) as the same pair.
                if (match.Participant1Id is int first && match.Participant2Id is int second
                    && component.Contains(first) && component.Contains(second)
                    && GroupRoundCoding.IsGroupRound(match.Round))
                {
                    pairs.Add(Key(first, second));
                }
            }

            componentIndex++;
        }

        return pairs;
    }

    public static List<TournamentMatchModel> Build(
        TournamentSchema schema,
        int tournamentId,
        List<TournamentParticipantModel> participants,
        List<TournamentMatchModel> groupMatches,
        string walkoverScore)
    {
        FormatFlags? flags = TournamentFormatCatalog.GetFlags(schema.Type ?? TournamentFormatCatalog.GroupsBracket);
        if (!flags.HasValue || !flags.Value.Groups)
        {
            return [];
        }

        (int winner, int loser) = ParseWalkoverScore(walkoverScore);
        Dictionary<int, List<TournamentParticipantModel>> groups = [];
        // A participant joins only the first group they appear in, and ids missing from
        // participants are skipped.
        HashSet<int> seen = [];
        foreach (TournamentMatchModel match in groupMatches)
        {
            if (!GroupRoundCoding.IsGroupRound(match.Round))
            {
                continue;
            }

            // Groups are keyed by the decoded group number and sorted by it below, so index g
            // follows group number, not order of appearance.
            int group = GroupRoundCoding.GroupOf((int)match.Round!);
            if (!groups.TryGetValue(group, out List<TournamentParticipantModel>? members))
            {
                groups[group] = members = [];
            }

            foreach (int? id in new[] { match.Participant1Id, match.Participant2Id })
            {
                int value;
                if (id is null
                    || !seen.Add(value = (int)id)
                    || participants.FirstOrDefault(x => x.Id == value) is not { } participant)
                {
                    continue;
                }

                members.Add(participant);
            }
        }

        if (groups.Count == 0)
        {
            return [];
        }

        // RankGroup receives every group match and filters it down to the matches between that
        // group's members.
        List<List<TournamentParticipantModel>> rankedGroups = groups
            .OrderBy(kv => kv.Key)
            .Select(kv => RankGroup(kv.Value, groupMatches, winner, loser))
            .ToList();
        // Maps each participant to its group's position g, which the bracket scheduler receives
        // through its lambda.
        Dictionary<int, int> groupOfId = [];
        for (int g = 0; g < rankedGroups.Count; g++)
        {
            foreach (TournamentParticipantModel p in rankedGroups[g])
            {
                groupOfId[p.Id] = g;
            }
        }
        int[] sizes = rankedGroups.Select(g => g.Count).ToArray();
        SchemaFinals.FinalsSplitResult split = SchemaFinals.FinalsSplit(sizes, schema);
        IReadOnlyList<TournamentFinal> finals = split.Finals;
        List<TournamentMatchModel> second = [];
        // startRank[g] is the next unassigned rank in group g. With two groups of four and Per
        // [[2,2],[2,2]], final 0 takes ranks 0–1 of both groups, startRank becomes [2,2], and
        // final 1 takes ranks 2–3.
        int[] startRank = new int[rankedGroups.Count];
        for (int f = 0; f < finals.Count; f++)
        {
            List<TournamentParticipantModel> field = [];

            // The field is as deep as the largest share any group gives this final; an empty row
            // yields no field.
            int fieldSize = split.Per[f].Count == 0 ? 0 : split.Per[f].Max();
            // The field is built tier by tier, and each tier is sorted by rating and then by id.
            // With Per [2,1], offset 0 takes the winners of both groups and offset 1 takes only
            // group 0's runner-up.
            for (int offset = 0; offset < fieldSize; offset++)
            {
                field.AddRange(Enumerable.Range(0, rankedGroups.Count)
                    .Where(g => offset < split.Per[f][g])
                    .Select(g => rankedGroups[g][startRank[g] + offset])
                    .OrderByDescending(BracketBuilder.ParticipantRating)
                    .ThenBy(p => p.Id));
            }

            // Ranks are advanced even when the field is too small, so later finals still start at
            // the right ranks.
            for (int g = 0; g < rankedGroups.Count; g++)
            {
                startRank[g] += split.Per[f][g];
            }

            if (field.Count < 2)
            {
                continue;
            }

            // Bracket finals get a copy of the schema carrying this final's placement setting.
            List<TournamentMatchModel> finalMatches = finals[f].Kind == FinalKind.RoundRobin
                ? BuildFinalRoundRobin(finals[f], field, groupMatches)
                : new SchemaBracketScheduler(schema with { Placement = finals[f].Placement }, p => groupOfId[p.Id])
                    .GenerateMatches(field);

            // Places continue after the earlier finals. With Totals [4,4], final 1 gets baseOffset
            // 5.
            if (f > 0)
            {
                // a later final awards the places below those of the earlier finals
                int baseOffset = 1;
                for (int e = 0; e < f; e++)
                {
                    baseOffset += split.Totals[e];
                }

                DemoteToLower(finalMatches, baseOffset);
            }

            second.AddRange(finalMatches);
        }

        return second;
    }

    /// <summary>
    /// A Final-bracket match gets baseOffset, and any other placed match moves from p to
    /// baseOffset+p-1 (base 5, place 3 gives 7). Every match ends up in the lower bracket, which is
    /// what CarryOverPairs looks for.
    /// </summary>
    private static void DemoteToLower(List<TournamentMatchModel> finalMatches, int baseOffset)
    {
        foreach (TournamentMatchModel match in finalMatches)
        {
            if (match.Bracket == BracketKind.Final)
            {
                match.PlaceAwarded = (byte)baseOffset;
            }
            else if (match.PlaceAwarded is byte place)
            {
                match.PlaceAwarded = (byte)(baseOffset + place - 1);
            }

            match.Bracket = BracketKind.Lower;
        }
    }

    /// <summary>
    /// A final's round robin over the field. With carry-over, the pairs that already
    /// met in the group stage are left out.
    /// </summary>
    private static List<TournamentMatchModel> BuildFinalRoundRobin(
        TournamentFinal final,
        List<TournamentParticipantModel> field,
        List<TournamentMatchModel> groupMatches)
    {
        // Without carry-over the full round robin over the field is returned.
        List<TournamentMatchModel> matches = new RoundRobinScheduler().GenerateMatches(field);
        if (final.Carry)
        {
            // Pairs are taken from every group match whose two participants are both in this
            // field.
            HashSet<int> ids = field.Select(a => a.Id).ToHashSet();
            HashSet<(int, int)> playedPairs = [];
            foreach (TournamentMatchModel match in groupMatches)
            {
                if (match.Participant1Id is int x && match.Participant2Id is int y
                    && ids.Contains(x) && ids.Contains(y))
                {
                    playedPairs.Add(Key(x, y));
                }
            }

            // Matches lacking a participant are kept; only pairs already played are dropped.
            matches = matches.Where(m => m.Participant1Id is not int a || m.Participant2Id is not int b
                || !playedPairs.Contains(Key(a, b))).ToList();
        }

        return matches;
    }

    /// <summary>
    /// Orders the ids so a pair has one key regardless of which side each played.
    /// </summary>
    private static (int, int) Key(int a, int b) => a < b ? (a, b) : (b, a);

    /// <summary>
    /// Standings of a round robin tally: match points first, then sets points,
    /// then name order. Walkovers count by their configured score.
    /// </summary>
    private static List<TournamentParticipantModel> RankGroup(
        List<TournamentParticipantModel> members,
        List<TournamentMatchModel> groupMatches,
        int woWinner,
        int woLoser)
    {
        HashSet<int> memberIds = members.Select(m => m.Id).ToHashSet();
        // The name used as the last tiebreak falls back from the custom name to the player name
        // and then to empty.
        Dictionary<int, Record> records = members.ToDictionary(p => p.Id, p => new Record
        {
            Participant = p,
            Name = p.Player?.CustomName ?? p.Player?.Name ?? string.Empty
        });

        foreach (TournamentMatchModel match in groupMatches)
        {
            if (match.Participant1Id is not int first || match.Participant2Id is not int second
                || !memberIds.Contains(first)
                || !memberIds.Contains(second))
            {
                continue;
            }

            // A walkover is worth 2 points to its winner and moves set difference by the
            // configured score, so "3:0" gives +3 and −3, whatever scores the match holds.
            if (match.Status == TournamentMatchStatus.Walkover
                && match.WalkoverWinnerId is int woWinnerId)
            {
                int woLoserId = woWinnerId == first ? second : first;
                records[woWinnerId].RankingPoints += 2;
                records[woWinnerId].SetsDiff += woWinner - woLoser;
                records[woLoserId].SetsDiff += woLoser - woWinner;
                continue;
            }

            // Matches not completed, or lacking either score, add nothing.
            if (match.Status != TournamentMatchStatus.Completed
                || match.Score1 is not decimal score1
                || match.Score2 is not decimal score2)
            {
                continue;
            }

            // Scores are truncated to whole numbers; a win earns 2 points and a draw 1 to each
            // side.
            int s1 = (int)score1;
            int s2 = (int)score2;
            records[first].SetsDiff += s1 - s2;
            records[second].SetsDiff += s2 - s1;
            if (s1 > s2)
            {
                records[first].RankingPoints += 2;
            }
            else if (s2 > s1)
            {
                records[second].RankingPoints += 2;
            }
            else
            {
                records[first].RankingPoints++;
                records[second].RankingPoints++;
            }
        }

        // Standings go by points, then set difference (both descending), then name in ascending
        // order.
        return records.Values
            .OrderByDescending(r => r.RankingPoints)
            .ThenByDescending(r => r.SetsDiff)
            .ThenBy(r => r.Name)
            .Select(r => r.Participant)
            .ToList();
    }

    /// <summary>
    /// Parses "winner:loser", so "3:1" gives (3,1); anything else, such as "3-0" or "a:b", falls
    /// back to (11,0).
    /// </summary>
    private static (int, int) ParseWalkoverScore(string walkoverScore)
    {
        string[] parts = walkoverScore.Split(':');
        return parts.Length == 2
            && int.TryParse(parts[0], out int winner)
            && int.TryParse(parts[1], out int loser)
                ? (winner, loser)
                : (11, 0);
    }

    /// <summary>
    /// The classes the given matches split their participants into: two participants
    /// are in one class if a chain of such matches connects them.
    /// </summary>
    private static List<HashSet<int>> ConnectedComponents(List<TournamentMatchModel> matches)
    {
        // Adjacency is recorded in both directions, since a match links its two participants
        // symmetrically.
        Dictionary<int, HashSet<int>> adj = [];
        void Link(int a, int b)
        {
            if (!adj.TryGetValue(a, out HashSet<int>? set))
            {
                set = adj[a] = [];
            }

            set.Add(b);
            if (!adj.TryGetValue(b, out HashSet<int>? other))
            {
                other = adj[b] = [];
            }

            other.Add(a);
        }

        foreach (TournamentMatchModel match in matches)
        {
            Link((int)match.Participant1Id!, (int)match.Participant2Id!);
        }

        HashSet<int> visited = [];
        List<HashSet<int>> components = [];
        // This is an iterative depth-first search; an id is marked visited when first pushed, so
        // it lands in exactly one field.
        foreach (int start in adj.Keys)
        {
            if (!visited.Add(start))
            {
                continue;
            }

            HashSet<int> component = [start];
            Stack<int> stack = new();
            stack.Push(start);
            while (stack.Count > 0)
            {
                foreach (int neighbour in adj[stack.Pop()])
                {
                    if (visited.Add(neighbour))
                    {
                        component.Add(neighbour);
                        stack.Push(neighbour);
                    }
                }
            }

            components.Add(component);
        }

        return components;
    }

    /// <summary>
    /// Holds one member's running tally while RankGroup adds up that group's matches.
    /// </summary>
    private sealed class Record
    {
        public required TournamentParticipantModel Participant { get; init; }

        public int RankingPoints { get; set; }

        public int SetsDiff { get; set; }

        public string Name { get; init; } = string.Empty;
    }
}
