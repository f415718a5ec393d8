namespace ALDENO.Tournaments.Schedulers;

using System.Collections.Generic;
using ALDENO.DataProviders.Models;

/// <summary>
/// Суточная лига: каждый с каждым в одном круге. Фактически это круговой
/// турнир (<c>RoundRobinScheduler</c>), вынесенный под отдельным именем
/// формата. Пока — обёртка над ним.
/// </summary>
public class LeagueScheduler : ITournamentScheduler
{
    /// <summary>
    /// Holds no per-call state, so one instance serves every call.
    /// </summary>
    private readonly RoundRobinScheduler _roundRobin = new();

    /// <summary>
    /// Same output as RoundRobinScheduler: rounds start at 1 and no match is made against the
    /// padding slot.
    /// </summary>
    public List<TournamentMatchModel> GenerateMatches(List<TournamentParticipantModel> participants)
        => _roundRobin.GenerateMatches(participants);
}
