using ALDENO.DataProviders.Models;
using ALDENO.Types;


namespace ALDENO.Tournaments.Schedulers;
/// <summary>
/// A double round robin: the single round robin is played twice, and the second lap swaps the two sides of every
/// match. The rounds of the second lap are numbered after the last round of the first.
/// </summary>
public class DoubleRoundRobinScheduler : ITournamentScheduler
{
    private readonly RoundRobinScheduler _roundRobin = new();

    public List<TournamentMatchModel> GenerateMatches(List<TournamentParticipantModel> participants)
    {
        var firstLap = _roundRobin.GenerateMatches(participants);

        // An empty first lap means there are no rounds to offset, so an empty list is returned.
        if (firstLap.Count == 0)
        {
            return firstLap;
        }

        // The second lap's rounds are offset by the highest first-lap round. With 5 rounds, round
        // 2 of the second lap becomes round 7.
        var lapRounds = firstLap.Max(m => m.Round.GetValueOrDefault());

        var matches = new List<TournamentMatchModel>(firstLap.Count * 2);

        matches.AddRange(firstLap);

        foreach (var match in firstLap)
        {
            // Only the ids, participants, round and tournament carry over; every other field of
            // the copy keeps its default, and Status restarts as Scheduled.
            matches.Add(new TournamentMatchModel
            {
                TournamentId = match.TournamentId,
                Participant1Id = match.Participant2Id,
                Participant1 = match.Participant2,
                Participant2Id = match.Participant1Id,
                Participant2 = match.Participant1,
                Round = match.Round.GetValueOrDefault() + lapRounds,
                Status = TournamentMatchStatus.Scheduled
            });
        }

        return matches;
    }
}
