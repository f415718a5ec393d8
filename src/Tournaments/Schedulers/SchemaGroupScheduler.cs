/*
 * Builds group-stage matches by ordering participants by rating, cutting them into group sizes
 * taken from the schema, and filling the groups according to the seeding mode. Each group then
 * gets its own round robin, and every round number is rewritten to carry that group's one-based
 * number.
 */
namespace ALDENO.Tournaments.Schedulers;

using System.Collections.Generic;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

/// <summary>
/// Фаза групп. После сида участники распределяются по группам
/// (<see cref="SchemaSeeder"/>), в каждой группе — круговой турнир
/// (<see cref="RoundRobinScheduler"/>). Номер тура кодируется вместе с
/// номером группы (<see cref="GroupRoundCoding"/>).
/// </summary>
public class SchemaGroupScheduler : ITournamentScheduler
{
    private readonly TournamentSchema _schema;
    private readonly RoundRobinScheduler _roundRobin;

    public SchemaGroupScheduler(TournamentSchema _schema)
    {
        this._schema = _schema;
        _roundRobin = new RoundRobinScheduler();
    }

    public List<TournamentMatchModel> GenerateMatches(List<TournamentParticipantModel> participants)
    {
        // Fewer than two participants return an empty list before any seeding or splitting.
        if (participants.Count < 2) return new List<TournamentMatchModel>();

        var seeded = SchemaSeeder.Seed(participants, _schema.Seeding);
        var sizes = SchemaGeometry.GroupSplit(seeded.Count, _schema.GroupBy,
            _schema.GroupCount, _schema.GroupSize);
        var groups = SchemaSeeder.DistributeIntoGroups(seeded, sizes, _schema.Seeding);

        var matches = new List<TournamentMatchModel>();
        for (int g = 0; g < groups.Count; g++)
        {
            var groupMatches = _roundRobin.GenerateMatches(groups[g]);
            // The round is overwritten in place. Group 2's round 1 becomes -199, so rounds of
            // different groups never share a value.
            foreach (var m in groupMatches)
                m.Round = GroupRoundCoding.Encode(g + 1, m.Round.GetValueOrDefault());
            matches.AddRange(groupMatches);
        }

        return matches;
    }
}
