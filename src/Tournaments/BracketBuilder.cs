using ALDENO.DataProviders.Models;
using ALDENO.Tournaments.Rttf;
using ALDENO.Types;

namespace ALDENO.Tournaments;

/// <summary>
/// Builds single-elimination brackets: seeding by rating, the seeded first round with byes, the
/// rounds linked winner-to-next-match, and the match for third place.
/// </summary>
public static class BracketBuilder
{
    /// <summary>
    /// The rating a participant is seeded by: the organizer's seed rating, else the rating of the
    /// player's hand that plays; 0 when neither is known.
    /// </summary>
    public static int ParticipantRating(TournamentParticipantModel participant) =>
        participant.SeedRating
        ?? participant.Player?.Hands?.FirstOrDefault(h => h.HandType == participant.HandType)?.Rating
        ?? 0;

    /// <summary>Strongest first; equal ratings keep the earlier registration (lower id) first.</summary>
    public static List<TournamentParticipantModel> SeedByRating(IEnumerable<TournamentParticipantModel> participants) =>
        participants.OrderByDescending(ParticipantRating).ThenBy(p => p.Id).ToList();

    public static int NextPowerOfTwo(int n) => RttfMath.NextPow2(n);

    /// <summary>
    /// For each slot of a bracket of <paramref name="size"/> (a power of two), the 0-based seed rank
    /// that sits there; adjacent slots meet in the first round.
    /// </summary>
    public static int[] BuildSeedSlotOrder(int size) =>
        size < 2 ? [0] : RttfShortBracketTemplate.OlympicOrder(size).Select(seed => seed - 1).ToArray();

    /// <summary>
    /// Builds the rounds of a bracket for the seeds (strongest first). Each match is linked to the
    /// match its winner enters (<c>NextMatch</c>, slot 1 or 2). A first-round match with one player
    /// is a bye: a walkover won by that player, who is put straight into the next match. The last
    /// round holds the final only.
    /// </summary>
    public static List<TournamentMatchModel>[] BuildSeeded(IReadOnlyList<TournamentParticipantModel> seeds, int tournamentId)
    {
        int size = NextPowerOfTwo(Math.Max(2, seeds.Count));
        int[] slotOrder = BuildSeedSlotOrder(size);
        int roundCount = RttfMath.Log2(size);
        var rounds = new List<TournamentMatchModel>[roundCount];

        for (int r = 0; r < roundCount; r++)
        {
            int count = size >> (r + 1);
            rounds[r] = new List<TournamentMatchModel>(count);
            for (int i = 0; i < count; i++)
            {
                rounds[r].Add(new TournamentMatchModel
                {
                    TournamentId = tournamentId,
                    Round = r + 1,
                    Bracket = BracketKind.Upper,
                    Status = TournamentMatchStatus.Scheduled,
                });
            }

            if (r > 0)
            {
                for (int i = 0; i < rounds[r - 1].Count; i++)
                {
                    rounds[r - 1][i].NextMatch = rounds[r][i / 2];
                    rounds[r - 1][i].NextMatchSlot = (byte)(i % 2 + 1);
                }
            }
        }

        for (int i = 0; i < rounds[0].Count; i++)
        {
            var match = rounds[0][i];
            var first = Seat(seeds, slotOrder[2 * i]);
            var second = Seat(seeds, slotOrder[2 * i + 1]);
            SetSide(match, 1, first);
            SetSide(match, 2, second);

            if ((first is null) != (second is null))
            {
                var lone = first ?? second!;
                match.Status = TournamentMatchStatus.Walkover;
                match.IsWalkover = true;
                match.WalkoverWinnerId = lone.Id;
                if (match.NextMatch is { } next)
                {
                    SetSide(next, match.NextMatchSlot!.Value, lone);
                }
            }
        }

        return rounds;
    }

    /// <summary>All matches of the rounds, round by round.</summary>
    public static List<TournamentMatchModel> Flatten(IEnumerable<List<TournamentMatchModel>> rounds) =>
        rounds.SelectMany(r => r).ToList();

    /// <summary>
    /// The match for third place between the semi-final losers, or null when the bracket has no
    /// semi-finals. A semi-final that is a bye sends no loser, so the match then starts as a
    /// walkover that its only entrant wins.
    /// </summary>
    public static TournamentMatchModel? BuildThirdPlace(List<TournamentMatchModel>[] rounds, int tournamentId)
    {
        if (rounds.Length < 2)
        {
            return null;
        }

        var third = new TournamentMatchModel
        {
            TournamentId = tournamentId,
            Round = rounds.Length,
            Bracket = BracketKind.ThirdPlace,
            PlaceAwarded = 3,
            Status = TournamentMatchStatus.Scheduled,
        };

        var semis = rounds[^2];
        for (int i = 0; i < semis.Count; i++)
        {
            if (semis[i].IsWalkover)
            {
                third.Status = TournamentMatchStatus.Walkover;
                third.IsWalkover = true;
                continue;
            }

            semis[i].LoserNextMatch = third;
            semis[i].LoserNextMatchSlot = (byte)(i + 1);
        }

        return third;
    }

    private static TournamentParticipantModel? Seat(IReadOnlyList<TournamentParticipantModel> seeds, int rank) =>
        rank < seeds.Count ? seeds[rank] : null;

    private static void SetSide(TournamentMatchModel match, byte slot, TournamentParticipantModel? participant)
    {
        if (participant is null)
        {
            return;
        }

        if (slot == 1)
        {
            match.Participant1 = participant;
            match.Participant1Id = participant.Id;
        }
        else
        {
            match.Participant2 = participant;
            match.Participant2Id = participant.Id;
        }
    }
}
