/*
 * Tests the tournament rules on in-memory models, with no database involved. Field makes
 * participants whose id doubles as seed order: id 1 is seeded highest at 1990, each next one 10
 * lower, and the player id is 100 plus the participant id. Play records a score and marks the
 * match completed. Scheduled matches are finished with Play and then fed into SecondStageBuilder
 * or TournamentStandingsCalculator.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Tournaments;
using ALDENO.Tournaments.Schedulers;
using ALDENO.Types;
using Xunit;

namespace ALDENO.Tests.Tournaments;

/// <summary>
/// The pure rules under the tournament jobs: schema validation, the schedulers and the standings.
/// </summary>
public class TournamentRulesTests
{
    /// <summary>Participants 1..n of tournament 1, the first the strongest.</summary>
    private static List<TournamentParticipantModel> Field(int n) =>
        Enumerable.Range(1, n).Select(i => new TournamentParticipantModel
        {
            Id = i,
            TournamentId = 1,
            PlayerId = 100 + i,
            SeedRating = 2000 - i * 10,
            Player = new PlayerModel { Id = 100 + i, Name = $"P{i}" },
        }).ToList();

    /// <summary>
    /// Writes both scores and sets Completed in one step, so a test can finish a scheduled match in
    /// place.
    /// </summary>
    private static void Play(TournamentMatchModel match, int score1, int score2)
    {
        match.Score1 = score1;
        match.Score2 = score2;
        match.Status = TournamentMatchStatus.Completed;
    }

    [Fact]
    public void Schema_is_normalized_and_incoherent_shapes_are_refused()
    {
        // A valid bracket for 8 participants. The name 'SingleElimination' is normalized to the
        // catalog's Bracket type, 9 sets are brought down to 5, and a group size of 20 is cut to
        // the 8 participants.
        var valid = TournamentSchemaValidator.Validate(
            new TournamentSchema { Type = "SingleElimination", Sets = 9, GroupSize = 20, Advance = 9 }, 8, requireType: true);
        Assert.True(valid.IsValid);
        Assert.Equal(TournamentFormatCatalog.Bracket, valid.Schema!.Type);
        Assert.Equal((5, 8), (valid.Schema.Sets, valid.Schema.GroupSize));

        // Refused: a schema with no type when one is required, a Swiss type, and a round robin for
        // one participant.
        Assert.False(TournamentSchemaValidator.Validate(new TournamentSchema(), 8, requireType: true).IsValid);
        Assert.False(TournamentSchemaValidator.Validate(new TournamentSchema { Type = "Swiss" }, 8).IsValid);
        Assert.False(TournamentSchemaValidator.Validate(new TournamentSchema { Type = "RoundRobin" }, 1).IsValid);
        // A carried round-robin final fed by one group only has no games left to play.
        var degenerate = new TournamentSchema
        {
            Type = TournamentFormatCatalog.GroupsFinalRR, GroupBy = GroupByMode.Count, GroupCount = 1,
            Finals = [new TournamentFinal { Kind = FinalKind.RoundRobin, Take = 3, Carry = true }],
        };
        Assert.False(TournamentSchemaValidator.Validate(degenerate, 6).IsValid);
    }

    [Fact]
    public void Round_robin_pairs_everyone_once_and_rests_one_per_round_when_odd()
    {
        // Five participants give 5·4/2 = 10 pairings. With an odd count one sits out each round,
        // so each of the 5 rounds has 2 matches over 4 distinct players.
        var matches = new RoundRobinScheduler().GenerateMatches(Field(5));

        Assert.Equal(10, matches.Count);
        // Each pair is sorted to (lower id, higher id), so a meeting counts once whichever side is
        // listed first. Ten distinct pairs means no pair meets twice.
        Assert.Equal(10, matches.Select(m => (Math.Min(m.Participant1Id!.Value, m.Participant2Id!.Value), Math.Max(m.Participant1Id!.Value, m.Participant2Id!.Value))).Distinct().Count());
        foreach (var round in matches.GroupBy(m => m.Round))
        {
            Assert.Equal(2, round.Count());
            Assert.Equal(4, round.SelectMany(m => new[] { m.Participant1Id, m.Participant2Id }).Distinct().Count());
        }
        Assert.Equal(5, matches.Select(m => m.Round).Distinct().Count());
    }

    [Fact]
    public void Single_elimination_gives_top_seeds_byes_and_plays_for_third_place()
    {
        var schema = new TournamentSchema { Type = TournamentFormatCatalog.Bracket, Placement = PlacementMode.Third };
        // Six participants leave two first-round byes, so there are 4 first-round matches, 2 of
        // them walkovers.
        var matches = new SchemaBracketScheduler(schema).GenerateMatches(Field(6));

        var first = matches.Where(m => m.Round == 1).ToList();
        Assert.Equal(4, first.Count);
        var byes = first.Where(m => m.IsWalkover).ToList();
        // The two strongest pass the first round and already sit in their second-round match.
        Assert.Equal(new[] { 1, 2 }, byes.Select(m => m.WalkoverWinnerId!.Value).Order());
        // NextMatchSlot says which side of the next match a bye winner fills, and that side
        // already holds them.
        Assert.All(byes, b => Assert.Equal(b.WalkoverWinnerId, b.NextMatchSlot == 1 ? b.NextMatch!.Participant1Id : b.NextMatch!.Participant2Id));
        // 1 and 2 meet only in the final.
        var semis = matches.Where(m => m.Round == 2).ToList();
        // No second-round match holds both of the top two seeds.
        Assert.DoesNotContain(semis, m => m.Participant1Id is 1 or 2 && m.Participant2Id is 1 or 2);

        // The final awards place 1 and the third-place match place 3. Each semi's loser goes to
        // that match, one into slot 1 and the other into slot 2.
        var final = Assert.Single(matches, m => m.Bracket == BracketKind.Final);
        Assert.Equal((byte)1, final.PlaceAwarded);
        var third = Assert.Single(matches, m => m.Bracket == BracketKind.ThirdPlace);
        Assert.Equal((byte)3, third.PlaceAwarded);
        Assert.All(semis, s => Assert.Same(third, s.LoserNextMatch));
        Assert.Equal(new byte?[] { 1, 2 }, semis.Select(s => s.LoserNextMatchSlot).Order());
    }

    [Fact]
    public void Groups_send_their_best_to_a_play_off_that_keeps_group_mates_apart()
    {
        // Eight players in two groups of four, the top two of each advancing, with a third-place
        // match.
        var schema = new TournamentSchema
        {
            Type = TournamentFormatCatalog.GroupsBracket, GroupBy = GroupByMode.Count, GroupCount = 2,
            Advance = 2, Placement = PlacementMode.Third, Sets = 3, SetsGroups = 3, SetsBracket = 3,
        };
        var field = Field(8);
        var groupMatches = new SchemaGroupScheduler(schema).GenerateMatches(field);

        // Two groups of four at 4·3/2 = 6 matches each give 12.
        Assert.Equal(12, groupMatches.Count);
        // Group rounds are coded negative: -100 * group + round.
        Assert.All(groupMatches, m => Assert.True(m.Round < 0));
        // The stronger participant wins every group match.
        foreach (var match in groupMatches)
        {
            // Lower ids are stronger in Field, so the side with the lower id wins 3:0.
            var firstStronger = match.Participant1Id < match.Participant2Id;
            Play(match, firstStronger ? 3 : 0, firstStronger ? 0 : 3);
        }

        // Builds the play-off from the completed group matches.
        var playOff = SecondStageBuilder.Build(schema, 1, field, groupMatches, "3:0");
        var semis = playOff.Where(m => m.Round == 1).ToList();
        Assert.Equal(2, semis.Count);
        // Decodes each participant's group from the round code. Group 1 round 1 is -99, and (99 +
        // 99) / 100 = 1; group 2 round 3 is -197, and (99 + 197) / 100 = 2.
        var groupOf = groupMatches.SelectMany(m => new[] { m.Participant1Id!.Value, m.Participant2Id!.Value }
            .Select(id => (id, group: (99 - m.Round!.Value) / 100))).Distinct().ToDictionary(x => x.id, x => x.group);
        var advanced = semis.SelectMany(m => new[] { m.Participant1Id!.Value, m.Participant2Id!.Value }).ToList();
        Assert.Equal(4, advanced.Distinct().Count());
        // Each group sends exactly two players, and every semi pairs players from different
        // groups.
        Assert.All(groupOf.Values.Distinct(), g => Assert.Equal(2, advanced.Count(id => groupOf[id] == g)));
        Assert.All(semis, m => Assert.NotEqual(groupOf[m.Participant1Id!.Value], groupOf[m.Participant2Id!.Value]));
        Assert.Single(playOff, m => m.Bracket == BracketKind.ThirdPlace);
    }

    [Fact]
    public void Single_elimination_standings_put_the_champion_first()
    {
        var tournament = new TournamentModel { Id = 1, TournamentType = TournamentType.SingleElimination, Participants = Field(4) };
        var calculator = new TournamentStandingsCalculator();
        // Before the draw there are no matches, and everyone is listed.
        Assert.Equal(4, calculator.Calculate(tournament).Count);

        // The first side wins every match: 1 beats 4 and 2 beats 3, then 1 beats 2 in the final.
        tournament.Matches = [new() { Id = 1, Round = 1, Participant1Id = 1, Participant2Id = 4 },
            new() { Id = 2, Round = 1, Participant1Id = 2, Participant2Id = 3 },
            new() { Id = 3, Round = 2, Participant1Id = 1, Participant2Id = 2 }];
        // Every match ends 3:1 to the first side, so participant 1 is champion and 2 runner-up,
        // which are players 101 and 102.
        tournament.Matches.ForEach(m => Play(m, 3, 1));
        var standings = calculator.Calculate(tournament);

        Assert.Equal(new[] { 101, 102 }, standings.OrderBy(s => s.Place).Take(2).Select(s => s.PlayerId));
    }

    [Fact]
    public void Round_robin_standings_rank_by_wins_then_head_to_head()
    {
        var field = Field(3);
        var tournament = new TournamentModel { Id = 1, TournamentType = TournamentType.RoundRobin, Participants = field };
        tournament.Matches = new RoundRobinScheduler().GenerateMatches(field);
        // P3 beats P1 3:0, P1 beats P2 3:2, P2 beats P3 3:2: one win each, the set difference decides.
        foreach (var match in tournament.Matches)
        {
            var pair = (match.Participant1Id!.Value, match.Participant2Id!.Value);
            // Maps each pairing, in either order, to the participant id that wins it.
            var winner = pair switch
            {
                (1, 3) or (3, 1) => 3,
                (1, 2) or (2, 1) => 1,
                _ => 2,
            };
            var lopsided = winner == 3;
            // The winner's side takes 3. P3 over P1 is 3:0 and the other two matches are 3:2. For
            // the pair (1, 3) the winner 3 is second, giving 0:3; for (2, 3) with 2 first, it
            // gives 3:2.
            Play(match, winner == pair.Item1 ? 3 : lopsided ? 0 : 2, winner == pair.Item1 ? (lopsided ? 0 : 2) : 3);
        }

        var standings = new TournamentStandingsCalculator().Calculate(tournament);

        // Set differences are P3 +3 -1 = +2, P2 -1 +1 = 0 and P1 -3 +1 = -2, hence the order 103,
        // 102, 101, each with one win and one loss.
        Assert.Equal(new[] { 103, 102, 101 }, standings.OrderBy(s => s.Place).Select(s => s.PlayerId));
        Assert.All(standings, s => Assert.Equal((1, 1), (s.Wins, s.Losses)));
    }
}
