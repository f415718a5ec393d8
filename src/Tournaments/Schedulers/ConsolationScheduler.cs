using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Tournaments.Schedulers;

/// <summary>
/// A single-elimination bracket with placement matches, so that every participant finishes with a definite place.
/// The winner of the final takes 1st place. Losers of the last rounds before the final race through one connected
/// lower bracket, whose surviving real match decides 3rd place. Losers of each earlier round play out their own
/// isolated placement band.
/// </summary>
/// <remarks>
/// A walkover in the upper bracket produces no loser. Such seats are carried as byes through the lower matches,
/// and a lower match with only one real side is created as a walkover.
/// </remarks>
public sealed class ConsolationScheduler : ITournamentScheduler
{
    /// <summary>
    /// Number of upper rounds, counted back from the round before the final, whose losers share the
    /// connected lower bracket; clamped later to 0..roundCount-1.
    /// </summary>
    private readonly int _longRounds;
    private readonly Func<TournamentParticipantModel, int>? _groupOf;

    /// <param name="longRounds">How many upper rounds, counted back from the round before the final, feed their losers
    /// into the connected lower bracket. The value is clamped to the rounds the bracket has.</param>
    /// <param name="groupOf">The group each participant belongs to. When given, participants are seeded with group
    /// separation (<see cref="SchemaSeeder.SeedWithGroupSeparation"/>). When left out, they are seeded by rating.</param>
    public ConsolationScheduler(int longRounds, Func<TournamentParticipantModel, int>? groupOf = null)
    {
        _longRounds = longRounds;
        _groupOf = groupOf;
    }

    public List<TournamentMatchModel> GenerateMatches(List<TournamentParticipantModel> participants)
    {
        // Fewer than two entrants make no bracket, so nothing is scheduled, not even a final.
        if (participants.Count < 2)
        {
            return [];
        }

        // Every match takes the tournament id of the first participant, so all participants are
        // expected to share one tournament.
        var tournamentId = participants[0].TournamentId;

        var seeds = _groupOf is not null
            ? SchemaSeeder.SeedWithGroupSeparation(participants, _groupOf)
            : BracketBuilder.SeedByRating(participants);
        var rounds = BracketBuilder.BuildSeeded(seeds, tournamentId);
        var roundCount = rounds.Length;
        // The upper bracket matches come first in the result; every lower and placement match is
        // appended after them.
        var emitted = new List<TournamentMatchModel>(BracketBuilder.Flatten(rounds));

        var final = rounds[^1][0];
        final.Bracket = BracketKind.Final;
        final.PlaceAwarded = 1;

        // The last longStart rounds before the final share one connected lower bracket.
        // Every round before them gets its own isolated placement band.
        var longStart = Math.Clamp(_longRounds, 0, roundCount - 1);
        // Rounds numbered below standaloneFrom get isolated bands. With 4 rounds and longRounds 2,
        // rounds 3 and 4 are the connected range and rounds 1 and 2 get their own bands.
        var standaloneFrom = roundCount - longStart;

        if (longStart > 0)
        {
            BuildConnectedLowerBracket(rounds, standaloneFrom, tournamentId, emitted);
        }

        for (var round = 1; round < standaloneFrom; round++)
        {
            BuildIsolatedPlacementBand(rounds[round - 1], round, roundCount, tournamentId, emitted);
        }

        return emitted;
    }

    /// <summary>
    /// Builds the placement band for the losers of one upper round. Its places begin directly below the
    /// <c>2^(drawSize - round)</c> places that the later rounds decide.
    /// </summary>
    /// <remarks>
    /// A walkover in the upper round has no loser, so it counts as a bye in the band. A band with no real
    /// loser at all is skipped.
    /// </remarks>
    private static void BuildIsolatedPlacementBand(
        List<TournamentMatchModel> upperRound, int round, int drawSize,
        int tournamentId, List<TournamentMatchModel> emitted)
    {
        // A walkover sends no loser down, so its seat is carried as a bye and keeps its index,
        // which holds each loser aligned with its place in the chain.
        var survivors = upperRound.Select(m => m.IsWalkover ? null : m).ToList();

        if (survivors.All(s => s is null))
        {
            return;
        }

        // The later rounds decide the top 2^(drawSize - round) places. With 4 rounds, the round 1
        // losers start below 1 << 3 = 8 and play for places 9 to 16.
        var bandBase = 1 << (drawSize - round);

        var chain = BuildFullPlacement(survivors, bandBase, tournamentId, emitted);

        // Every real upper match sends its loser into the seat the placement chain assigned it.
        for (var i = 0; i < survivors.Count; i++)
        {
            if (survivors[i] is { } match)
            {
                // The chain has one entry per upper match in the same order, so index i is that
                // match's loser seat.
                var (placer, slot) = chain[i];
                match.LoserNextMatch = placer;
                match.LoserNextMatchSlot = slot;
            }
        }
    }

    /// <summary>
    /// Builds a full placement bracket for the given sources, where null stands for a bye. The result holds, for each
    /// source, the match and slot its player enters. Adjacent sources meet in a first-round match. The winners are
    /// placed recursively from <paramref name="bandBase"/> upward, and the losers below the winners' places. An odd
    /// last source is carried straight into the winners' half. A lone real source gets a walkover match that awards
    /// <c>bandBase + 1</c>.
    /// </summary>
    private static List<(TournamentMatchModel? Placer, byte Slot)> BuildFullPlacement(
        IReadOnlyList<TournamentMatchModel?> sources, int bandBase,
        int tournamentId, List<TournamentMatchModel> sink)
    {
        switch (sources.Count)
        {
            case <= 0:
                return [];
            case 1:
                if (sources[0] is null)
                {
                    // A lone bye needs no match.
                    return [(null, 0)];
                }

                // A lone real source is settled by a walkover match that awards the top place of the band.
                var lone = NewLowerMatch(tournamentId);
                lone.IsWalkover = true;
                lone.Status = TournamentMatchStatus.Walkover;
                // checked turns a place above 255 into an OverflowException rather than letting it
                // wrap in the byte field.
                lone.PlaceAwarded = checked((byte)(bandBase + 1));
                sink.Add(lone);

                return [(lone, 1)];
        }

        // The sources split into a winners' half placed from bandBase up and a losers' half placed
        // after all the winners' places.
        var half = sources.Count / 2;
        var hasOdd = sources.Count % 2 == 1;
        var winnerCount = half + (hasOdd ? 1 : 0);
        var winnerIsReal = new bool[winnerCount];
        var loserIsReal = new bool[half];

        for (var i = 0; i < half; i++)
        {
            var hasUpper = sources[2 * i] is not null;
            var hasLower = sources[2 * i + 1] is not null;

            winnerIsReal[i] = hasUpper || hasLower;
            loserIsReal[i] = hasUpper && hasLower;
        }

        if (hasOdd)
        {
            // An odd last source plays no first-round match and always counts as real, so it takes
            // a winners' seat as a bye.
            winnerIsReal[half] = true;
        }

        // The recursion uses flags only: a winner or loser seat is real when that pair can produce
        // a player there.
        var upperBind = BuildFullPlacement(ToSourceStubs(winnerIsReal), bandBase, tournamentId, sink);
        // The losers' places start after the winners' places. With 4 sources and bandBase 8,
        // winners play for 9 and 10, and losers for 11 and 12.
        var lowerBind = BuildFullPlacement(ToSourceStubs(loserIsReal), bandBase + winnerCount, tournamentId, sink);

        // Each pair of sources meets in a first-round match. Its winner moves on into the upper half and its loser
        // into the lower half. A pair of two byes gets no match.
        var chain = new (TournamentMatchModel? Placer, byte Slot)[sources.Count];

        for (var i = 0; i < half; i++)
        {
            var hasUpper = sources[2 * i] is not null;
            var hasLower = sources[2 * i + 1] is not null;

            if (!hasUpper && !hasLower)
            {
                chain[2 * i] = (null, 0);
                chain[2 * i + 1] = (null, 0);
                continue;
            }

            var match = NewLowerMatch(tournamentId);

            // Round is only set on the first-round matches of a placement bracket; deeper matches
            // keep the default.
            match.Round = 1;
            chain[2 * i] = (match, 1);
            chain[2 * i + 1] = (match, 2);

            // If upperBind[i] is a bye, no link is made and the winner's path ends with the place
            // this match settles.
            LinkNext(match, upperBind[i], loser: false);

            if (hasUpper && hasLower)
            {
                LinkNext(match, lowerBind[i], loser: true);
            }
            else
            {
                // With only one real side, the match is a walkover and has no loser to place.
                match.IsWalkover = true;
                match.Status = TournamentMatchStatus.Walkover;
            }

            sink.Add(match);
        }

        if (hasOdd)
        {
            // The odd source goes straight to its winners' seat, with no first-round match.
            chain[sources.Count - 1] = upperBind[half];
        }

        return chain.ToList();
    }

    private static void LinkNext(TournamentMatchModel from, (TournamentMatchModel? Placer, byte Slot) to, bool loser)
    {
        if (to.Placer is null)
        {
            // A bye seat has no match, so the player's path ends here.
            return; // a bye-bye counterpart, nothing to link
        }

        if (loser)
        {
            from.LoserNextMatch = to.Placer;
            from.LoserNextMatchSlot = to.Slot;
        }
        else
        {
            from.NextMatch = to.Placer;
            from.NextMatchSlot = to.Slot;
        }
    }

    /// <summary>
    /// Turns a list of flags into placement sources: a real entry becomes <see cref="RealSlotSentinel"/>,
    /// and a bye becomes null.
    /// </summary>
    private static List<TournamentMatchModel?> ToSourceStubs(bool[] isReal)
    {
        var stubs = new List<TournamentMatchModel?>(isReal.Length);

        foreach (var real in isReal)
        {
            stubs.Add(real ? RealSlotSentinel : null);
        }

        return stubs;
    }

    /// <summary>
    /// Stands in for a real source when placements are built recursively. It is only ever tested against null
    /// and is never linked or emitted.
    /// </summary>
    private static readonly TournamentMatchModel RealSlotSentinel = new();

    /// <summary>
    /// Pairs the losers of two upper matches into one lower match, with null as a bye. Only a match
    /// with both sides real counts as real, and a pair of two byes leaves an empty slot.
    /// </summary>
    private static void TieOrDrop(TournamentMatchModel? a, TournamentMatchModel? b, ref (List<LowerSlot> Slots, int TournamentId, List<TournamentMatchModel> Real, List<TournamentMatchModel> Sink) state)
    {
        if (a is null && b is null)
        {
            state.Slots.Add(new LowerSlot(null, false));
            return;
        }

        var match = NewLowerMatch(state.TournamentId);

        if (a is not null)
        {
            a.LoserNextMatch = match;
            a.LoserNextMatchSlot = 1;
        }

        if (b is not null)
        {
            b.LoserNextMatch = match;
            b.LoserNextMatchSlot = 2;
        }

        if (a is null || b is null)
        {
            match.IsWalkover = true;
            match.Status = TournamentMatchStatus.Walkover;
        }
        else
        {
            state.Real.Add(match);
        }

        state.Sink.Add(match);
        state.Slots.Add(new LowerSlot(match, true));
    }

    /// <summary>
    /// Builds the connected lower bracket. The losers of upper round <paramref name="longStart"/> play among
    /// themselves. The losers of each later round, up to the round before the final, drop in against the lower
    /// survivors. The survivors are then consolidated until at most one real one is left, and its match awards
    /// 3rd place.
    /// </summary>
    /// <remarks>
    /// Each lower round records its real matches. Their losers are then placed by
    /// <see cref="BuildLowerClassificationSubBrackets"/>, counting down from the last place the connected bracket covers.
    /// </remarks>
    private static void BuildConnectedLowerBracket(
        List<TournamentMatchModel>[] byRound,
        int longStart,
        int tournamentId,
        List<TournamentMatchModel> sink)
    {
        var roundCount = byRound.Length;

        // The real matches of every lower round, in the order they are built.
        var lowerRounds = new List<List<TournamentMatchModel>>();

        // The losers of the first connected round play among themselves.
        var (survivors, realMatches) = PairUpperLosersAmongThemselves(byRound[longStart - 1], tournamentId, sink);
        // This first lower round holds only upper losers, so its real matches are the first ones
        // handed to the classification step.
        lowerRounds.Add(realMatches);

        // The losers of every later upper round, up to the round before the final, drop in against the lower survivors.
        for (var round = longStart + 1; round <= roundCount - 1; round++)
        {
            // round - longStart alternates the drop-in order from one round to the next, reversing
            // it on odd counts.
            var (carried, dropInMatches) = DropInto(
                survivors, byRound[round - 1], tournamentId, sink, round - longStart);

            lowerRounds.Add(dropInMatches);
            survivors = carried;

            // Unless the next drop-in is the last one, the survivors first play each other to halve the field.
            if (survivors.Count > 1 && round < roundCount - 1)
            {
                var (consolidated, matches) = ConsolidateSurvivors(survivors, tournamentId, sink);

                lowerRounds.Add(matches);
                survivors = consolidated;
            }
        }

        // Keep pairing the survivors until at most one real survivor is left.
        while (survivors.Count(s => s.CarriesReal) > 1)
        {
            var (consolidated, matches) = ConsolidateSurvivors(survivors, tournamentId, sink);

            lowerRounds.Add(matches);
            survivors = consolidated;
        }

        // The match of the last real survivor awards 3rd place.
        var thirdPlaceWinner = survivors.FirstOrDefault(s => s.CarriesReal).Match;

        if (thirdPlaceWinner is not null)
        {
            thirdPlaceWinner.Bracket = BracketKind.ThirdPlace;
            thirdPlaceWinner.PlaceAwarded = (byte)3;
        }

        // The connected bracket covers the two finalists plus one loser per real upper match in its rounds.
        var realBelowLongStart = 0;

        for (var round = longStart; round <= roundCount - 1; round++)
        {
            realBelowLongStart += byRound[round - 1].Count(m => !m.IsWalkover);
        }

        // The two finalists plus one loser for each real upper match in the connected rounds. This
        // sets where the bottom-up place count starts.
        var totalPlayers = 2 + realBelowLongStart;

        BuildLowerClassificationSubBrackets(lowerRounds, totalPlayers, tournamentId, sink);
    }

    /// <summary>
    /// Places the losers of each lower round. Taken in turn, each round with real matches claims as many places as it
    /// has matches, counting down from <paramref name="totalPlayers"/>, and its losers play out those places in a full
    /// placement bracket. The round that holds the 3rd-place match is skipped.
    /// </summary>
    private static void BuildLowerClassificationSubBrackets(
        List<List<TournamentMatchModel>> lowerRounds, int totalPlayers,
        int tournamentId, List<TournamentMatchModel> sink)
    {
        var playersBelow = totalPlayers;

        foreach (var round in lowerRounds)
        {
            // The round that holds the 3rd-place match is skipped as a whole, so its other real
            // matches get no placement link from this step.
            if (round.Any(m => m.Bracket == BracketKind.ThirdPlace))
            {
                continue;
            }

            var round1 = round;
            var width = round1.Count;

            if (width == 0)
            {
                continue;
            }

            // Places are claimed from the bottom up, in the order the rounds were built. With 12
            // players and a round of 4 matches, those losers play for places 9 to 12.
            var fromPlace = playersBelow - width + 1;

            playersBelow -= width;

            // BuildFullPlacement awards bandBase + 1 first, so fromPlace - 1 makes the top of the
            // band fromPlace.
            var placements = BuildFullPlacement([.. round1], fromPlace - 1, tournamentId, sink);

            for (var i = 0; i < round1.Count; i++)
            {
                var (placer, slot) = placements[i];
                // This overwrites any LoserNextMatch that was set when the match was built.
                round1[i].LoserNextMatch = placer;
                round1[i].LoserNextMatchSlot = slot;
            }
        }
    }

    /// <summary>
    /// Pairs the losers of an upper round with each other, two adjacent matches at a time. A walkover in the upper
    /// round has no loser, so a pair with only one real loser becomes a walkover and a pair of two byes gets no match.
    /// </summary>
    private static (List<LowerSlot> Slots, List<TournamentMatchModel> Real) PairUpperLosersAmongThemselves(
        List<TournamentMatchModel> upperRound, int tournamentId, List<TournamentMatchModel> sink)
    {
        var state = (Slots: new List<LowerSlot>(), TournamentId: tournamentId, Real: new List<TournamentMatchModel>(), Sink: sink);

        var worse = upperRound.Select(m => m.IsWalkover ? null : m).ToList();

        var n = worse.Count;

        for (var i = 0; i < n / 2; i++)
        {
            TieOrDrop(worse[2 * i], worse[2 * i + 1], ref state);
        }

        // An odd last loser is paired with a bye.
        if (n % 2 == 1)
        {
            // An odd last loser is settled by a walkover and still fills a survivor slot.
            TieOrDrop(worse[n - 1], null, ref state);
        }

        return (state.Slots, state.Real);
    }

    /// <summary>
    /// Drops the losers of an upper round in against the lower survivors. A survivor moves on into slot 1 and the
    /// upper loser takes slot 2. On every odd <paramref name="injectionIndex"/>, the upper losers are taken in reverse
    /// order so that players who met earlier do not meet again at once.
    /// </summary>
    /// <remarks>
    /// Only a match with a real player on both sides is returned as real. A match with one real side is a walkover,
    /// and a seat with neither side real stays a bye.
    /// </remarks>
    private static (List<LowerSlot> Survivors, List<TournamentMatchModel> Matches) DropInto(
        List<LowerSlot> survivors, List<TournamentMatchModel> upperFeed, int tournamentId, List<TournamentMatchModel> sink,
        int injectionIndex)
    {
        var upper = upperFeed.Select(m => m.IsWalkover ? null : m).ToList();

        // If the two lists differ in length, the shorter one is padded with byes, so every index
        // gets a seat.
        var feeds = Math.Max(survivors.Count, upper.Count);

        var next = new List<LowerSlot>(feeds);
        var matches = new List<TournamentMatchModel>();

        for (var j = 0; j < feeds; j++)
        {
            var carried = j < survivors.Count ? survivors[j] : new LowerSlot(null, false);
            // Mirrored indexing pairs survivor j with the loser from the opposite end of the upper
            // round.
            var round = injectionIndex % 2 == 1 ? upper.Count - 1 - j : j;
            var winner = round >= 0 && round < upper.Count ? upper[round] : null;

            if (!carried.CarriesReal && winner is null)
            {
                next.Add(new LowerSlot(null, false));
                continue;
            }

            var match = NewLowerMatch(tournamentId);

            // A bye survivor has no match, so there is nothing to link forward.
            if (carried.Match is { } carriedMatch)
            {
                carriedMatch.NextMatch = match;
                carriedMatch.NextMatchSlot = 1;
            }

            if (winner is not null)
            {
                winner.LoserNextMatch = match;
                winner.LoserNextMatchSlot = 2;
            }

            if (carried.CarriesReal && winner is not null)
            {
                matches.Add(match);
            }
            else
            {
                // Only one side is real, so the match is a walkover.
                match.IsWalkover = true;
                match.Status = TournamentMatchStatus.Walkover;
            }

            sink.Add(match);
            // Even a walkover seat counts as real, since exactly one real player moves on through
            // it.
            next.Add(new LowerSlot(match, true));
        }

        return (next, matches);
    }

    /// <summary>
    /// Plays one consolidation round between adjacent lower survivors, with an odd last survivor paired against a bye.
    /// A pair with only one real side becomes a walkover, and a pair of two byes gets no match.
    /// </summary>
    private static (List<LowerSlot> Survivors, List<TournamentMatchModel> Matches) ConsolidateSurvivors(
        List<LowerSlot> survivors, int tournamentId, List<TournamentMatchModel> sink)
    {
        var slots = new List<LowerSlot>();
        var real = new List<TournamentMatchModel>();

        void PairInto(LowerSlot a, LowerSlot b)
        {
            if (!a.CarriesReal && !b.CarriesReal)
            {
                slots.Add(new LowerSlot(null, false));
                return;
            }

            var match = NewLowerMatch(tournamentId);

            if (a.Match is { } aMatch)
            {
                aMatch.NextMatch = match;
                aMatch.NextMatchSlot = 1;
            }

            if (b.Match is { } bMatch)
            {
                bMatch.NextMatch = match;
                bMatch.NextMatchSlot = 2;
            }

            if (a.CarriesReal && b.CarriesReal)
            {
                real.Add(match);
            }
            else
            {
                match.IsWalkover = true;
                match.Status = TournamentMatchStatus.Walkover;
            }

            sink.Add(match);
            slots.Add(new LowerSlot(match, true));
        }

        // Holds the number of survivors, not pairs; halving it gives the matches and an odd
        // remainder gives the bye pairing.
        var pairs = survivors.Count;

        for (var p = 0; p < pairs / 2; p++)
        {
            PairInto(survivors[2 * p], survivors[2 * p + 1]);
        }

        if (pairs % 2 == 1)
        {
            PairInto(survivors[pairs - 1], new LowerSlot(null, false));
        }

        return (slots, real);
    }

    /// <summary>
    /// All placement and lower matches start as Lower and Scheduled; the callers then set walkover,
    /// 3rd-place and place fields.
    /// </summary>
    private static TournamentMatchModel NewLowerMatch(int tournamentId) => new()
    {
        TournamentId = tournamentId,
        Bracket = BracketKind.Lower,
        Status = TournamentMatchStatus.Scheduled
    };

    /// <summary>
    /// One seat in the lower bracket: the match that feeds it (null for a bye) and whether a real player arrives there.
    /// </summary>
    private readonly record struct LowerSlot(TournamentMatchModel? Match, bool CarriesReal);
}
