namespace ALDENO.Tournaments.Schedulers;

using System.Collections.Generic;
using System.Linq;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

/// <summary>
/// Круговой турнир: каждый с каждым по одному разу. Алгоритм круга
/// Бергера (circle method): фиксируем первого, остальные ротируются
/// каждый тур; нечётное число участников добивается одним пустым
/// местом — у кого напротив него пусто, тот в этом туре отдыхает,
/// матч в расписание не попадает.
/// Порядок круга — как пришли участники.
/// </summary>
public class RoundRobinScheduler : ITournamentScheduler
{
    public List<TournamentMatchModel> GenerateMatches(List<TournamentParticipantModel> participants)
    {
        var list = participants.ToList();
        // The null is the bye slot. Whoever faces it rests that round.
        if (list.Count % 2 != 0) list.Add(null!);

        int n = list.Count;
        // n slots need n - 1 rounds for everyone to meet once. An empty list gives -1 rounds and
        // no matches, and a single participant is padded to 2 and gets none.
        int rounds = n - 1;
        var matches = new List<TournamentMatchModel>();
        var rotation = list.ToList();

        for (int round = 0; round < rounds; round++)
        {
            // Slot i plays slot n-1-i. The first round therefore pairs the input order from both
            // ends.
            for (int i = 0; i < n / 2; i++)
            {
                var p1 = rotation[i];
                var p2 = rotation[n - 1 - i];
                // Skips the bye pairing, so it never becomes a match.
                if (p1 is null || p2 is null) continue;

                matches.Add(new TournamentMatchModel
                {
                    TournamentId = p1.TournamentId,
                    Participant1Id = p1.Id,
                    Participant1 = p1,
                    Participant2Id = p2.Id,
                    Participant2 = p2,
                    Round = round + 1,
                    Status = TournamentMatchStatus.Scheduled
                });
            }

            // ротация (фиксированный первый): последний переезжает на индекс 1
            var last = rotation[n - 1];
            // Slot 0 never moves. Shifting the rest right by one and wrapping the last into slot 1
            // gives each round fresh pairs.
            for (int i = n - 1; i > 1; i--) rotation[i] = rotation[i - 1];
            rotation[1] = last;
        }

        return matches;
    }
}
