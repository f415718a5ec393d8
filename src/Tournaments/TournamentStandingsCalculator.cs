/*
 * Builds a flat standings table for a tournament by choosing one of four rankings: per-group
 * places interleaved across groups, placement from bracket and final matches, a points-based round
 * robin, or the round in which each player was knocked out. Each path first adds up wins, losses,
 * sets and ranking points per participant in PlayerStats through AccumulateRoundRobinMatch,
 * scoring walkovers from the tournament's walkover score string. Round-robin orders come from
 * RoundRobinRanker.RankTiedSet. The bracket path keeps the lowest place each participant earns and
 * fills the gaps with free places. Removed participants are left out, and Calculate finally gives
 * every entry the same stage and no group.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Tournaments.Schedulers;
using ALDENO.Types;

namespace ALDENO.Tournaments;

/// <summary>
/// Has no fields, so each call works only from the tournament passed in and calls do not affect
/// each other.
/// </summary>
public class TournamentStandingsCalculator
{
    /// <summary>
    /// Picks a ranking method, runs it, and flattens its entries; the returned places come from
    /// that method unchanged.
    /// </summary>
    public List<TournamentStandingEntry> Calculate(TournamentModel tournament)
    {
        // kind stays null when there is no schema or the schema has no type, which sends the
        // choice to the TournamentType branches below.
        FormatFlags? kind = tournament.Schema?.Type is { } key ? TournamentFormatCatalog.GetFlags(key) : null;

        // With a schema the format flags decide the ranking; without one the
        // tournament type does.
        List<TournamentStandingEntry> core;
        TournamentStage overallStage;
        if (kind is { } f)
        {
            // The branches are tested in order, so a groups format whose group phase already feeds
            // later matches falls through to the Bracket/Two or FinalRr cases.
            if (f.Groups && !BracketStageExists(tournament))
            {
                core = CalculateGroupPhaseOverall(tournament);
                overallStage = TournamentStage.Groups;
            }
            else if (f.Bracket || f.Two)
            {
                core = CalculateConsolation(tournament);
                overallStage = TournamentStage.Bracket;
            }
            else if (f.Groups && f.FinalRr)
            {
                // Only matches whose Round is not negative are scanned; matches with a null Round
                // are still counted.
                core = CalculateRoundRobin(tournament, positiveRoundsOnly: true);
                overallStage = TournamentStage.Bracket;
            }
            else
            {
                core = CalculateRoundRobin(tournament);
                overallStage = TournamentStage.Single;
            }
        }
        else if (tournament.TournamentType == TournamentType.SingleElimination)
        {
            core = CalculateSingleElimination(tournament);
            overallStage = TournamentStage.Bracket;
        }
        else if (tournament.TournamentType == TournamentType.ConsolationShort
            || tournament.TournamentType == TournamentType.ConsolationLong
            || tournament.TournamentType == TournamentType.ConsolationMixed)
        {
            core = CalculateConsolation(tournament);
            overallStage = TournamentStage.Bracket;
        }
        else
        {
            core = CalculateRoundRobin(tournament);
            overallStage = TournamentStage.Single;
        }

        // The standings form one flat table: every entry gets the overall stage and
        // loses its group tag, which would otherwise split the standings by group.
        return core
            .Select(e => e with { Stage = overallStage, GroupNumber = null })
            .ToList();
    }

    /// <summary>
    /// True when any match lies outside the group rounds, i.e. the group phase feeds
    /// an elimination stage.
    /// </summary>
    private static bool BracketStageExists(TournamentModel tournament)
    {
        return tournament.Matches.Any(m => !GroupRoundCoding.IsGroupRound(m.Round));
    }

    /// <summary>
    /// Ranks across groups by group place first, so all group winners come before all runners-up,
    /// and then renumbers from 1.
    /// </summary>
    private List<TournamentStandingEntry> CalculateGroupPhaseOverall(TournamentModel tournament)
    {
        var groupStandings = CalculateGroupStandings(tournament);

        // With two groups of three, A1 and B1 take places 1 and 2 ordered by points, set
        // difference, sets won and name, then A2 and B2 take 3 and 4, and so on.
        var ordered = groupStandings
            .OrderBy(e => e.Place)
            .ThenByDescending(e => e.RankingPoints)
            .ThenByDescending(e => e.SetsWon - e.SetsLost)
            .ThenByDescending(e => e.SetsWon)
            .ThenBy(e => e.PlayerName)
            .ToList();

        var result = new List<TournamentStandingEntry>(ordered.Count);
        // The new place is the position in the merged order, which replaces the place inside the
        // group.
        for (var i = 0; i < ordered.Count; i++)
            result.Add(ordered[i] with { Place = i + 1, GroupNumber = null });

        return result;
    }

    private List<TournamentStandingEntry> CalculateGroupStandings(TournamentModel tournament)
    {
        var groupMatches = tournament.Matches
            .Where(m => GroupRoundCoding.IsGroupRound(m.Round))
            .ToList();

        // With no group matches there are no groups to rank, so the empty list leads to empty
        // standings.
        if (groupMatches.Count == 0)
            return new List<TournamentStandingEntry>();

        // Keyed by participant id; removed participants are missing here, so their ids are skipped
        // when groups are collected.
        var participants = tournament.Participants
            .Where(p => p.RemovedAt == null)
            .ToDictionary(p => p.Id);

        // A SortedDictionary, so groups are ranked and appended in ascending group number.
        var participantsByGroup = new SortedDictionary<int, HashSet<int>>();
        foreach (var match in groupMatches)
        {
            var group = GroupRoundCoding.GroupOf(match.Round!.Value);
            if (!participantsByGroup.TryGetValue(group, out var ids))
                participantsByGroup[group] = ids = [];

            // A group's members are the participants seen in its matches; a participant who
            // appears in no group match is not ranked.
            foreach (var pid in new[] { match.Participant1Id, match.Participant2Id })
            {
                if (pid is { } id && participants.ContainsKey(id))
                    ids.Add(id);
            }
        }

        var (woWinner, woLoser) = ParseWalkoverScore(tournament.WalkoverScore);

        var groupResults = new List<TournamentStandingEntry>();

        foreach (var (group, participantIds) in participantsByGroup)
        {
            // Names fall back from CustomName to Name to an empty string, the same rule used by
            // every path in this class.
            var stats = participantIds.Select(id => participants[id]).ToDictionary(
                p => p.Id,
                p => new PlayerStats
                {
                    PlayerId = p.PlayerId,
                    PlayerName = p.Player?.CustomName ?? p.Player?.Name ?? string.Empty,
                    AvatarPath = GetAvatarPath(p.Player?.Images)
                });

            // Only this group's matches are accumulated, so points and sets never mix across
            // groups.
            var matches = groupMatches.Where(m => GroupRoundCoding.GroupOf(m.Round!.Value) == group).ToList();
            foreach (var match in matches)
                AccumulateRoundRobinMatch(match, stats, woWinner, woLoser);

            // Ties on ranking points are settled by RankTiedSet using only this group's matches
            // and the same walkover score.
            var rankedIds = RoundRobinRanker.RankTiedSet(
                stats.Keys,
                stats.ToDictionary(kv => kv.Key, kv => kv.Value.RankingPoints),
                matches,
                woWinner,
                woLoser,
                id => stats[id].PlayerName);
            // Place i + 1 is the rank within the group; Stage and GroupNumber are kept so
            // CalculateGroupPhaseOverall can sort by group place.
            for (var i = 0; i < rankedIds.Count; i++)
                groupResults.Add(ToEntry(stats[rankedIds[i]], i + 1)
                    with { Stage = TournamentStage.Groups, GroupNumber = group });
        }

        return groupResults;
    }

    /// <summary>
    /// Adds one match to the running totals; the ranking methods rely on it skipping unfinished
    /// matches and participants missing from stats.
    /// </summary>
    private static void AccumulateRoundRobinMatch(
        TournamentMatchModel match,
        Dictionary<int, PlayerStats> stats,
        int woWinner,
        int woLoser)
    {
        // A walkover needs a named winner and both slots filled; otherwise it falls to the
        // completed-match check below and is ignored.
        if (match.Status == TournamentMatchStatus.Walkover && match.WalkoverWinnerId != null && match.Participant1Id != null && match.Participant2Id != null)
        {
            var winner = match.WalkoverWinnerId.Value;
            // The loser is whichever slot is not the winner, so a winner id matching neither slot
            // makes participant 1 the loser.
            var loser = winner == match.Participant1Id.Value ? match.Participant2Id.Value : match.Participant1Id.Value;
            if (stats.TryGetValue(winner, out var winnerStats))
                winnerStats.WalkoverWins++;
            if (stats.TryGetValue(loser, out var loserStats))
                loserStats.WalkoverLosses++;

            // The winner gets 2 points and is credited the walkover score as sets, e.g. a score of
            // 3:0 adds 3 sets won and 0 lost; the loser gets the reverse and no points.
            if (stats.TryGetValue(winner, out var multiSetWinner))
            {
                multiSetWinner.RankingPoints += 2;
                multiSetWinner.SetsWon += woWinner;
                multiSetWinner.SetsLost += woLoser;
            }
            if (stats.TryGetValue(loser, out var multiSetLoser))
            {
                multiSetLoser.SetsWon += woLoser;
                multiSetLoser.SetsLost += woWinner;
            }
            return;
        }

        // Scheduled or unfinished matches and matches with an empty slot add nothing.
        if (match.Status != TournamentMatchStatus.Completed || match.Score1 == null || match.Score2 == null || match.Participant1Id == null || match.Participant2Id == null)
            return;

        // Scores are cast to int and count as sets won.
        var p1 = (int)match.Score1.Value;
        var p2 = (int)match.Score2.Value;

        // If either participant is not in stats, the whole match is dropped, so neither side gets
        // a partial total.
        if (!stats.TryGetValue(match.Participant1Id.Value, out var s1))
            return;
        if (!stats.TryGetValue(match.Participant2Id.Value, out var s2))
            return;

        // For a 3:1 result, participant 1 gains 3 sets won and 1 lost, participant 2 gains 1 won
        // and 3 lost.
        s1.SetsWon += p1;
        s1.SetsLost += p2;
        s2.SetsWon += p2;
        s2.SetsLost += p1;

        if (p1 > p2)
        {
            s1.Wins++;
            s1.RankingPoints += 2;
            s2.Losses++;
        }
        else if (p2 > p1)
        {
            s2.Wins++;
            s2.RankingPoints += 2;
            s1.Losses++;
        }
        else
        {
            // A drawn score gives each side one point, half of a win.
            s1.RankingPoints += 1;
            s2.RankingPoints += 1;
        }
    }

    /// <summary>
    /// Copies the totals into an entry at the given place; Stage and GroupNumber are not set here.
    /// </summary>
    private static TournamentStandingEntry ToEntry(PlayerStats s, int place) => new()
    {
        Place = place,
        PlayerId = s.PlayerId,
        PlayerName = s.PlayerName,
        AvatarPath = s.AvatarPath,
        Wins = s.Wins,
        Losses = s.Losses,
        SetsWon = s.SetsWon,
        SetsLost = s.SetsLost,
        WalkoverWins = s.WalkoverWins,
        RankingPoints = s.RankingPoints
    };

    /// <summary>
    /// Totals across every match in the tournament, of any round or bracket, for the participants
    /// who have not been removed.
    /// </summary>
    private Dictionary<int, PlayerStats> BuildBracketStats(TournamentModel tournament)
    {
        var stats = tournament.Participants
            .Where(p => p.RemovedAt == null)
            .ToDictionary(
                p => p.Id,
                p => new PlayerStats
                {
                    PlayerId = p.PlayerId,
                    PlayerName = p.Player?.CustomName ?? p.Player?.Name ?? string.Empty,
                    AvatarPath = GetAvatarPath(p.Player?.Images)
                });

        var (woWinner, woLoser) = ParseWalkoverScore(tournament.WalkoverScore);
        foreach (var match in tournament.Matches)
            AccumulateRoundRobinMatch(match, stats, woWinner, woLoser);

        return stats;
    }

    /// <summary>
    /// Adds the totals for the participant when there are any and returns the entry unchanged
    /// otherwise.
    /// </summary>
    private static TournamentStandingEntry WithStats(TournamentStandingEntry entry, int participantId, Dictionary<int, PlayerStats> stats)
    {
        if (!stats.TryGetValue(participantId, out var s))
            return entry;

        return entry with
        {
            Wins = s.Wins,
            Losses = s.Losses,
            SetsWon = s.SetsWon,
            SetsLost = s.SetsLost,
            WalkoverWins = s.WalkoverWins,
            RankingPoints = s.RankingPoints
        };
    }

    /// <summary>
    /// Ranks every non-removed participant in one table by ranking points, with RankTiedSet
    /// breaking ties.
    /// </summary>
    private List<TournamentStandingEntry> CalculateRoundRobin(TournamentModel tournament, bool positiveRoundsOnly = false)
    {
        var participants = tournament.Participants
            .Where(p => p.RemovedAt == null)
            .ToList();

        var stats = participants.ToDictionary(
            p => p.Id,
            p => new PlayerStats
            {
                PlayerId = p.PlayerId,
                PlayerName = p.Player?.CustomName ?? p.Player?.Name ?? string.Empty,
                AvatarPath = GetAvatarPath(p.Player?.Images)
            });

        var (woWinner, woLoser) = ParseWalkoverScore(tournament.WalkoverScore);

        // The same filtered list is used for both the totals and the tie-breaks, so they agree on
        // which matches count.
        var matchesToScan = positiveRoundsOnly
            ? tournament.Matches.Where(m => !(m.Round is { } r && r < 0)).ToList()
            : tournament.Matches;

        foreach (var match in matchesToScan)
            AccumulateRoundRobinMatch(match, stats, woWinner, woLoser);

        // Participants with no counted match still take part, with zero points.
        var rankedIds = RoundRobinRanker.RankTiedSet(
            stats.Keys,
            stats.ToDictionary(kv => kv.Key, kv => kv.Value.RankingPoints),
            matchesToScan,
            woWinner,
            woLoser,
            id => stats[id].PlayerName);

        var results = new List<TournamentStandingEntry>();
        // Places run 1, 2, 3 with no shared places, whatever ties RankTiedSet was given.
        for (var i = 0; i < rankedIds.Count; i++)
            results.Add(ToEntry(stats[rankedIds[i]], i + 1));

        return results;
    }

    /// <summary>
    /// Places participants from the final, from matches that award a place, and from round-robin
    /// final bands, keeping the lowest place each participant earns, then fills in everyone else
    /// after them.
    /// </summary>
    private List<TournamentStandingEntry> CalculateConsolation(TournamentModel tournament)
    {
        var participants = tournament.Participants
            .Where(p => p.RemovedAt == null)
            .ToList();
        // Maps participant id to the best place earned so far; a lower number always wins over a
        // higher one.
        var placeByParticipant = new Dictionary<int, int>();
        var stats = BuildBracketStats(tournament);

        // Round-robin band places are recorded first, so a later final or place-awarding match can
        // only improve on them.
        AssignRoundRobinFinalBands(tournament, participants,
            (participantId, place) =>
            {
                if (participantId == null)
                    return;

                if (!placeByParticipant.TryGetValue(participantId.Value, out var existing) || place < existing)
                    placeByParticipant[participantId.Value] = place;
            });

        // Matches without a decided result give a null winner and loser, which TrySetPlace
        // ignores.
        foreach (var match in tournament.Matches)
        {
            var winner = ResolveWinner(match);
            var loser = ResolveLoser(match);

            if (match.Bracket == BracketKind.Final)
            {
                // The final's winner takes first place and its loser second.
                TrySetPlace(winner, 1);
                TrySetPlace(loser, 2);
                continue;
            }

            // Matches that award no place and are not the final do not affect the placing.
            if (match.PlaceAwarded is not { } place)
                continue;

            // A place match with no next match decides two places: for place 5 the winner gets 5
            // and the loser 6.
            if (match.NextMatchId == null)
            {
                TrySetPlace(winner, place);
                TrySetPlace(loser, place + 1);
            }
            else
            {
                // When the match leads on, the winner still plays for a better place, so only the
                // loser is placed now.
                TrySetPlace(loser, place);
            }
        }

        // Placed participants come first in place order; unplaced ones follow by points, set
        // difference, sets won, name and finally id, which makes the order stable.
        var orderedParticipants = participants
            .OrderBy(p => placeByParticipant.TryGetValue(p.Id, out var place) ? place : int.MaxValue)
            .ThenByDescending(p => stats.GetValueOrDefault(p.Id)?.RankingPoints ?? 0)
            .ThenByDescending(p =>
            {
                var s = GetStats(p.Id);
                return s.SetsWon - s.SetsLost;
            })
            .ThenByDescending(p => GetStats(p.Id).SetsWon)
            .ThenBy(p => GetStats(p.Id).PlayerName)
            .ThenBy(p => p.Id)
            .ToList();

        // Built after every awarded place is known, so free places never collide with awarded
        // ones.
        var taken = new HashSet<int>(placeByParticipant.Values);
        // Keeps its value between calls, so free places are given out in increasing order.
        var nextFreePlace = 1;

        PlayerStats GetStats(int participantId)
            => stats.TryGetValue(participantId, out var s) ? s : new PlayerStats();

        var results = new List<TournamentStandingEntry>();
        foreach (var participant in orderedParticipants)
        {
            int place;
            // With places 1, 2, 5 and 6 taken, unplaced participants get 3, 4, 7, 8 in their
            // tie-break order.
            if (!placeByParticipant.TryGetValue(participant.Id, out place))
            {
                // A participant without an awarded place takes the next free one.
                place = FreeTieBreakPlace();
            }

            results.Add(WithStats(new TournamentStandingEntry
            {
                Place = place,
                PlayerId = participant.PlayerId,
                PlayerName = participant.Player?.CustomName ?? participant.Player?.Name ?? string.Empty,
                AvatarPath = GetAvatarPath(participant.Player?.Images)
            }, participant.Id, stats));
        }

        return results;

        // Keeps the smaller place when a participant is placed twice, e.g. 2 as final loser beats
        // 6 from an earlier match.
        void TrySetPlace(int? participantId, int place)
        {
            if (participantId == null)
                return;

            if (!placeByParticipant.TryGetValue(participantId.Value, out var existing) || place < existing)
                placeByParticipant[participantId.Value] = place;
        }

        // Finds the lowest place that is neither awarded nor already handed out, and marks it
        // taken.
        int FreeTieBreakPlace()
        {
            while (taken.Contains(nextFreePlace))
                nextFreePlace++;
            taken.Add(nextFreePlace);
            return nextFreePlace;
        }
    }

    /// <summary>
    /// Places the participants of the round-robin finals. The open lower-bracket
    /// matches are grouped into connected components, ordered by the best participant
    /// rating in each, and the j-th component is ranked as a small round robin into the
    /// place band of the j-th round-robin final, which starts after the places of all
    /// finals before it.
    /// </summary>
    private void AssignRoundRobinFinalBands(
        TournamentModel tournament,
        List<TournamentParticipantModel> participants,
        Action<int?, int> tryAssign)
    {
        // Without a schema there are no finals to band, so nothing is assigned.
        var schema = tournament.Schema;
        if (schema is null)
            return;

        var finals = SchemaFinals.FinalsOf(schema);
        if (!finals.Any(f => f.Kind == FinalKind.RoundRobin))
            return;

        // Each final's band starts where the previous finals' places end: with totals 2, 4, 4 and
        // the last two finals round robin, the bands start at 3 and 7.
        var bandStarts = new List<int>();
        var nextPlace = 1;
        var split = SchemaFinals.FinalsSplit(RecoverGroupSizes(tournament), finals);
        for (var i = 0; i < finals.Count; i++)
        {
            if (finals[i].Kind == FinalKind.RoundRobin)
                bandStarts.Add(nextPlace);
            // split.Totals[i] is used as the number of places final i spans, whatever its kind.
            nextPlace += split.Totals[i];
        }
        if (bandStarts.Count == 0)
            return;

        // Only lower-bracket matches with a positive round, no awarded place, no following match
        // for either side, and both slots filled form the round-robin finals.
        var bracketMatches = tournament.Matches
            .Where(m => m.Round is { } round && round > 0
                && m.Bracket == BracketKind.Lower && m.PlaceAwarded is null
                && m.NextMatchId is null && m.LoserNextMatchId is null
                && m.Participant1Id is not null && m.Participant2Id is not null)
            .ToList();
        if (bracketMatches.Count == 0)
            return;

        // Each component is one set of participants linked through these matches, e.g. matches
        // 1–2, 2–3 and 4–5 give {1,2,3} and {4,5}.
        var components = ConnectedComponents(bracketMatches);
        var (woWinner, woLoser) = ParseWalkoverScore(tournament.WalkoverScore);
        var participantById = participants.ToDictionary(p => p.Id, p => p);
        // The component holding the highest-rated participant gets the first band; equal best
        // ratings are broken by the smallest participant id.
        var ordered = components
            .OrderByDescending(c => c.Max(id => participantById.TryGetValue(id, out var p)
                ? BracketBuilder.ParticipantRating(p)
                : int.MinValue))
            .ThenBy(c => c.Min())
            .ToList();

        // Components beyond the number of bands get no band places here.
        for (var i = 0; i < ordered.Count && i < bandStarts.Count; i++)
        {
            var participantIds = ordered[i];
            // One round robin over the whole component; AccumulateRoundRobinMatch skips
            // the unplayed matches.
            var stats = participantIds.ToDictionary(
                id => id,
                id => new PlayerStats
                {
                    PlayerName = participantById.TryGetValue(id, out var p)
                        ? p.Player?.CustomName ?? p.Player?.Name ?? string.Empty
                        : string.Empty
                });
            // Every tournament match between two members counts, not only the filtered
            // lower-bracket ones.
            foreach (var bracketMatch in tournament.Matches)
            {
                if (bracketMatch.Participant1Id is { } p1
                    && bracketMatch.Participant2Id is { } p2
                    && participantIds.Contains(p1) && participantIds.Contains(p2))
                {
                    AccumulateRoundRobinMatch(bracketMatch, stats, woWinner, woLoser);
                }
            }

            // The ranking order is turned into consecutive places from the band start, and
            // tryAssign keeps a lower place if one was already set.
            var orderedIds = RoundRobinRanker.RankTiedSet(participantIds, stats.ToDictionary(kv => kv.Key, kv => kv.Value.RankingPoints), tournament.Matches,
                woWinner, woLoser, id => stats[id].PlayerName);
            var place = bandStarts[i];
            foreach (var participantId in orderedIds)
                tryAssign(participantId, place++);
        }
    }

    /// <summary>
    /// Sizes of the groups, counted from the distinct participants of each group's
    /// matches, in group order.
    /// </summary>
    private static IReadOnlyList<int> RecoverGroupSizes(TournamentModel tournament)
    {
        // Group members are counted from group matches only, and removed participants are counted
        // too because ids are not filtered.
        var participantsByGroup = new Dictionary<int, HashSet<int>>();
        foreach (var match in tournament.Matches)
        {
            if (!GroupRoundCoding.IsGroupRound(match.Round))
                continue;
            var group = GroupRoundCoding.GroupOf(match.Round!.Value);
            if (!participantsByGroup.TryGetValue(group, out var ids))
                participantsByGroup[group] = ids = [];
            foreach (var pid in new[] { match.Participant1Id, match.Participant2Id })
            {
                // An empty slot adds nothing to the count.
                if (pid is { } id)
                    ids.Add(id);
            }
        }
        // Sizes are listed in ascending group number, e.g. groups 1 and 2 with 4 and 3 distinct
        // participants give [4, 3].
        return participantsByGroup.OrderBy(kv => kv.Key).Select(kv => kv.Value.Count).ToList();
    }

    /// <summary>
    /// Connected components of the given matches, with an edge per match between its
    /// two participants.
    /// </summary>
    private static List<HashSet<int>> ConnectedComponents(List<TournamentMatchModel> matches)
    {
        // Undirected graph: each match adds an edge in both directions, and the sets drop
        // duplicate edges from rematches.
        var adjacency = new Dictionary<int, HashSet<int>>();
        void Link(int a, int b)
        {
            if (!adjacency.TryGetValue(a, out var as_))
                adjacency[a] = as_ = [];
            as_.Add(b);
            if (!adjacency.TryGetValue(b, out var bs))
                adjacency[b] = bs = [];
            bs.Add(a);
        }
        foreach (var match in matches)
            Link(match.Participant1Id!.Value, match.Participant2Id!.Value);

        // A participant is marked visited as soon as it is added, so no participant lands in two
        // components.
        var visited = new HashSet<int>();
        var components = new List<HashSet<int>>();
        // Each unvisited participant starts a new component, found by an iterative depth-first
        // walk with an explicit stack.
        foreach (var start in adjacency.Keys)
        {
            if (!visited.Add(start))
                continue;
            var component = new HashSet<int> { start };
            var stack = new Stack<int>();
            stack.Push(start);
            while (stack.Count > 0)
            {
                foreach (var next in adjacency[stack.Pop()])
                {
                    if (visited.Add(next))
                    {
                        component.Add(next);
                        stack.Push(next);
                    }
                }
            }
            components.Add(component);
        }
        return components;
    }

    /// <summary>
    /// A walkover's winner is taken as recorded; a completed match needs two scores that differ and
    /// both slots filled, so a draw has no winner.
    /// </summary>
    private static int? ResolveWinner(TournamentMatchModel match)
    {
        if (match.Status == TournamentMatchStatus.Walkover && match.WalkoverWinnerId != null)
            return match.WalkoverWinnerId;

        if (match.Status == TournamentMatchStatus.Completed && match.Score1 != null && match.Score2 != null && match.Score1 != match.Score2
            && match.Participant1Id != null && match.Participant2Id != null)
            return match.Score1 > match.Score2 ? match.Participant1Id : match.Participant2Id;

        return null;
    }

    /// <summary>
    /// Returns null when a slot is empty, so a walkover with one missing side yields no loser.
    /// </summary>
    private static int? ResolveLoser(TournamentMatchModel match)
    {
        if (match.Participant1Id == null || match.Participant2Id == null)
            return null;

        if (match.Status == TournamentMatchStatus.Walkover && match.WalkoverWinnerId != null)
            return match.WalkoverWinnerId == match.Participant1Id ? match.Participant2Id : match.Participant1Id;

        if (match.Status == TournamentMatchStatus.Completed && match.Score1 != null && match.Score2 != null && match.Score1 != match.Score2)
            return match.Score1 > match.Score2 ? match.Participant2Id : match.Participant1Id;

        return null;
    }

    /// <summary>
    /// Ranks by how late each participant was knocked out; those knocked out in the same round
    /// share a place.
    /// </summary>
    private List<TournamentStandingEntry> CalculateSingleElimination(TournamentModel tournament)
    {
        var participants = tournament.Participants
            .Where(p => p.RemovedAt == null)
            .ToList();

        var stats = BuildBracketStats(tournament);

        var eliminatedInRound = new Dictionary<int, int>();
        // Highest round number among the matches, with a null round counted as 0; an empty match
        // list gives 0.
        var maxRound = tournament.Matches.Select(m => m.Round ?? 0).DefaultIfEmpty(0).Max();

        // Only finished matches knock a participant out.
        foreach (var match in tournament.Matches.Where(m => m.Status == TournamentMatchStatus.Completed || m.Status == TournamentMatchStatus.Walkover))
        {
            if (match.Participant1Id == null || match.Participant2Id == null)
                continue;

            int loserId;
            if (match.Status == TournamentMatchStatus.Walkover)
            {
                if (match.WalkoverWinnerId == null)
                    continue;
                // The loser is the slot that is not the walkover winner.
                loserId = (match.WalkoverWinnerId == match.Participant1Id ? match.Participant2Id : match.Participant1Id)!.Value;
            }
            else
            {
                if (match.Score1 == null || match.Score2 == null)
                    continue;
                // An equal score counts participant 2 as the loser.
                loserId = match.Score1 >= match.Score2 ? match.Participant2Id.Value : match.Participant1Id.Value;
            }

            // If a participant loses more than one match, the last one in match order sets the
            // round.
            eliminatedInRound[loserId] = match.Round ?? 0;
        }

        // Never-eliminated participants sort as maxRound + 1, ahead of everyone; with maxRound 3
        // the champion comes first, then the round 3 loser, then round 2 losers.
        var ordered = participants
            .OrderBy(p => eliminatedInRound.TryGetValue(p.Id, out var roundInt) ? -roundInt : -(maxRound + 1))
            .ThenBy(p => p.Id)
            .ToList();

        var results = new List<TournamentStandingEntry>();
        var rank = 1;

        // Ranks follow standard competition ranking: the two round 2 losers at positions 3 and 4
        // both get place 3, and the next round's losers get place 5.
        for (int i = 0; i < ordered.Count; i++)
        {
            var p = ordered[i];
            if (i > 0)
            {
                var prevId = ordered[i - 1].Id;
                var prevRound = eliminatedInRound.GetValueOrDefault(prevId, maxRound + 1);
                var curRound = eliminatedInRound.GetValueOrDefault(p.Id, maxRound + 1);
                // A new round restarts the rank at the position in the list, leaving a gap after a
                // shared place.
                if (curRound != prevRound)
                    rank = i + 1;
            }

            results.Add(WithStats(new TournamentStandingEntry
            {
                Place = rank,
                PlayerId = p.PlayerId,
                PlayerName = p.Player?.CustomName ?? p.Player?.Name ?? string.Empty,
                AvatarPath = GetAvatarPath(p.Player?.Images)
            }, p.Id, stats));
        }

        return results;
    }

    /// <summary>
    /// Uses the first image of avatar type; no images or no avatar gives null.
    /// </summary>
    private static string? GetAvatarPath(IList<ImageModel>? images)
    {
        var avatar = images?.FirstOrDefault(i => i.Type == ImageType.Avatar);
        return avatar != null ? $"Images/avatar/{avatar.Name}" : null;
    }

    /// <summary>
    /// Reads a "winner:loser" string such as "3:0" into (3, 0); anything else, including extra
    /// parts or non-numbers, falls back to (11, 0).
    /// </summary>
    private static (int WoWinner, int WoLoser) ParseWalkoverScore(string walkoverScore)
    {
        var parts = walkoverScore.Split(':');
        if (parts.Length == 2 && int.TryParse(parts[0], out var a) && int.TryParse(parts[1], out var b))
            return (a, b);
        return (11, 0);
    }

    /// <summary>
    /// Mutable per-participant totals filled by AccumulateRoundRobinMatch; a win adds 2 ranking
    /// points and a draw adds 1.
    /// </summary>
    private sealed class PlayerStats
    {
        public string PlayerName { get; set; } = string.Empty;
        public int PlayerId { get; set; }
        public string? AvatarPath { get; set; }
        public int Wins { get; set; }
        public int Losses { get; set; }
        public int SetsWon { get; set; }
        public int SetsLost { get; set; }
        public int WalkoverWins { get; set; }
        public int WalkoverLosses { get; set; }
        public int RankingPoints { get; set; }
    }
}
