namespace ALDENO.Tournaments.Schedulers;

using System.Collections.Generic;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

/// <summary>
/// Плей-офф по схеме. Режимы размещения <see cref="PlacementMode.All"/> и
/// <see cref="PlacementMode.AllConnected"/> отдаются утешительному каскаду;
/// иначе строится одиночная сетка <see cref="BracketBuilder"/>, при
/// <see cref="PlacementMode.Third"/> — с отдельным матчем за 3-е место.
/// </summary>
public class SchemaBracketScheduler : ITournamentScheduler
{
    private readonly TournamentSchema _schema;
    private readonly System.Func<TournamentParticipantModel, int>? _groupOf;

    /// <summary>
    /// <paramref name="_groupOf"/> задан — это кубок поверх групп: ранги
    /// раскладываются по сетке так, чтобы участники одной группы были
    /// разведены как можно дальше; если такая раскладка не найдена —
    /// остаётся исходный порядок. Без него кубок сеется по схеме и на
    /// группы не смотрит.
    /// </summary>
    public SchemaBracketScheduler(TournamentSchema _schema,
        System.Func<TournamentParticipantModel, int>? _groupOf = null)
    {
        this._schema = _schema;
        this._groupOf = _groupOf;
    }

    public List<TournamentMatchModel> GenerateMatches(List<TournamentParticipantModel> participants)
    {
        // With fewer than two players there is nothing to schedule. This also keeps
        // participants[0] below valid.
        if (participants.Count < 2) return new List<TournamentMatchModel>();

        // Every match takes the tournament id of the first participant. The list is assumed to
        // come from a single tournament.
        int tournamentId = participants[0].TournamentId;

        // All — утешительный каскад без сцепки ступеней
        if (_schema.Placement == PlacementMode.All)
            return new ConsolationScheduler(longRounds: 0, _groupOf).GenerateMatches(participants);

        // AllConnected — каскад полностью, без ограничения на место
        if (_schema.Placement == PlacementMode.AllConnected)
            return new ConsolationScheduler(longRounds: int.MaxValue, _groupOf).GenerateMatches(participants);

        // Кубок поверх групп — с разведением групп, иначе обычный сид схемы
        var bracket = _groupOf is not null
            ? SchemaSeeder.SeedWithGroupSeparation(participants, _groupOf)
            : SchemaSeeder.Seed(participants, _schema.Seeding);
        // Only this branch sets the final's Bracket and PlaceAwarded. The cascade branches above
        // return earlier and leave them alone.
        var rounds = BracketBuilder.BuildSeeded(bracket, tournamentId);

        // The last round holds exactly the final, at index 0.
        var final = rounds[^1][0];
        final.Bracket = BracketKind.Final;
        final.PlaceAwarded = 1; // победитель кубка — 1
        var matches = BracketBuilder.Flatten(rounds);

        // Third — отдельный матч за 3-е место
        if (_schema.Placement == PlacementMode.Third)
        {
            var third = BracketBuilder.BuildThirdPlace(rounds, tournamentId);
            // Added only when BuildThirdPlace returns a match.
            if (third is not null) matches.Add(third);
        }

        return matches;
    }
}
