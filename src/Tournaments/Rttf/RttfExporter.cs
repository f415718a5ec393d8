/*
 * Turns a tournament model into one line of TournamentManager XML. The output has a schema tree of
 * stages and places, followed by numbered Stage elements: the player list, the group or
 * round-robin stage, one stage per emitted final, and a closing stage of finished games. Export
 * takes one of three paths: a single-pool round robin, a double round robin split into two legs,
 * or groups followed by finals. On the groups-and-finals path, knock-out games are split per final
 * by their next-match links and awarded places, and round-robin final games by connected players.
 * Each bracket is rebuilt through RttfBracketBuilder and then filled with placed participants and
 * scores. All writers share one XmlWriter, so every element must be closed in the order it was
 * opened, and players are referenced by the braced GUIDs from the per-participant info map built
 * once in Export.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using ALDENO.DataProviders.Models;
using ALDENO.Tournaments.Schedulers;
using ALDENO.Types;

namespace ALDENO.Tournaments.Rttf;

/// <summary>
///     Builds the TournamentManager XML document for a tournament: the player list, the group stage, one stage per
///     final (a bracket, or a group for a round-robin final) and the finished games with their results.
/// </summary>
public static class RttfExporter
{
    /// <summary>
    /// A single-pool round robin is capped at 16 players. MaxPlayerCount in every round-robin
    /// schema is written from this alias, and both round-robin paths reject a larger pool with
    /// RttfExportException before any XML is written.
    /// </summary>
    private const int RoundRobinMaxPlayerCount = RoundRobinPlayerLimit;
    private const int RoundRobinPlayerLimit = 16;
    /// <summary>
    /// Double round-robin legs list a fixed 16 places and a fixed PlayerCount of 16, whatever the
    /// number of entrants.
    /// </summary>
    private const int RoundRobinGridSize = 16;

    /// <summary>
    /// The same GUID is written into a StageSchema's Guid attribute and into the schema value of
    /// the stage built from it, which pairs each stage with its schema entry.
    /// </summary>
    private static readonly Guid PlayerListSchemaGuid = new("C513EF57-9BDC-40B2-9D67-7DE1C6CB21A7");
    private static readonly Guid GroupSchemaGuid = new("D0D59BDB-19D9-40CD-A504-61D551420E88");
    private static readonly Guid BracketSchemaGuid = new("07C3999E-96BA-4DBA-BDB4-A72A1F997FD6");
    /// <summary>
    /// The second leg of a double round robin has its own GUID so that its stage can point at the
    /// leg schema nested under the first leg's schema.
    /// </summary>
    private static readonly Guid SecondLegSchemaGuid = new("A6C6F1B2-2C6D-4E7A-9F1D-2B3C4D5E6F70");

    // One schema GUID per final; later finals beyond the list share the last one.
    private static readonly Guid[] FinalSchemaGuids =
    [
        BracketSchemaGuid,
        new("1A2B3C4D-0002-4000-8000-00000000F002"),
        new("1A2B3C4D-0003-4000-8000-00000000F003"),
        new("1A2B3C4D-0004-4000-8000-00000000F004")
    ];

    /// <summary>
    /// Returns the XML text. It throws InvalidOperationException when the schema is not set, and
    /// RttfExportException from the round-robin paths when the pool holds more than 16 players.
    /// </summary>
    public static string Export(TournamentModel tournament, IReadOnlyDictionary<int, RttfPlayerInfo> playerInfo)
    {
        // Every branch below reads the schema's format flags or group settings, so nothing can be
        // exported without it.
        var schema = tournament.Schema ?? throw new InvalidOperationException("Tournament has no finalized Schema — cannot export.");

        // Removed participants are dropped here, so they get no player entry and no seat. Games
        // they played are still read from tournament.Matches, and references to them come out as
        // Empty because they have no entry in infoByParticipant.
        var participants = tournament.Participants.Where(p => !p.RemovedAt.HasValue).ToList();
        // The map is keyed by participant id, while playerInfo is looked up by player id. A player
        // with no supplied info gets a fresh random GUID and a placeholder name, so repeated
        // exports give that player a different GUID each time.
        var infoByParticipant = participants.ToDictionary(
            p => p.Id,
            p => playerInfo.TryGetValue(p.PlayerId, out var info)
                ? info
                : new RttfPlayerInfo { Guid = Guid.NewGuid(), Name = $"Player {p.PlayerId}" });

        // A format with no groups, no bracket and no round-robin final is exported as one pool.
        // The Rr count in its flags then picks the single or double round-robin layout.
        if (IsSinglePoolRoundRobin(schema))
        {
            return IsDoubleRoundRobin(schema)
                ? ExportDoubleRoundRobin(tournament, schema, participants, infoByParticipant)
                : ExportRoundRobin(tournament, schema, participants, infoByParticipant);
        }

        // Finals are built before anything is written, because the schema's PlayerCount, its
        // Places and its SubStages all depend on which final stages will exist.
        return WriteTournamentDocument(tournament, writer =>
        {
            var finals = EffectiveFinals(schema);
            var finalStages = BuildFinals(tournament, finals, infoByParticipant);
            // Group sizes come from the recorded group games, and the schema's GroupSize is used
            // when none are recorded. For example, groups with 4, 4 and 3 players seen in games
            // give [4, 4, 3] and a maximum of 4.
            var recovered = RecoverGroupSizes(tournament);
            var maxGroupSize = recovered is { Count: > 0 } ? recovered.Max() : schema.GroupSize;

            WriteSchema(writer, schema, participants.Count, maxGroupSize, finals, finalStages);

            // The stage order is fixed: Stage0 is the player list, Stage1 the groups, Stage2
            // onward one stage per built final, and then the finished-games stage numbered after
            // the last final. BuildFinals numbers the finals from 2 to match this.
            writer.WriteStartElement("Stages");
            WritePlayerListStage(writer, participants, infoByParticipant);
            WriteGroupStage(writer, tournament, infoByParticipant, schema);
            foreach (var final in finalStages)
            {
                switch (final)
                {
                    case FinalBracket fb:
                        WriteBracketStage(writer, fb, infoByParticipant);
                        break;
                    case FinalGroup fg:
                        WriteRrFinalStage(writer, fg, infoByParticipant);
                        break;
                }
            }
            // WriteFinalStage works out its own stage number from finalStages.Count, so it must
            // receive the same list whose stages were just written.
            WriteFinalStage(writer, tournament, finalStages, infoByParticipant);
            writer.WriteEndElement();
        });
    }

    /// <summary>
    /// Wraps a body writer in the Tournament root element with fixed attributes, then adds the
    /// trailing empty ActiveGames and OnlineTranslation elements. All three export paths go through
    /// here.
    /// </summary>
    private static string WriteTournamentDocument(TournamentModel tournament, Action<XmlWriter> writeBody)
    {
        var sb = new StringBuilder();
        // With no declaration and no indentation the result is a single line of markup. Character
        // checking is off, and values pass through Clean instead, so forbidden characters are
        // stripped rather than rejected by the writer.
        var settings = new XmlWriterSettings
        {
            OmitXmlDeclaration = true,
            Indent = false,
            Encoding = new UTF8Encoding(false),
            CheckCharacters = false
        };

        using var writer = XmlWriter.Create(sb, settings);
        writer.WriteStartElement("Tournament");
        writer.WriteAttributeString("Name", Clean(tournament.Name));
        writer.WriteAttributeString("ID", string.Empty);
        writer.WriteAttributeString("RatingType", "0");
        writer.WriteAttributeString("SportKind", "0");
        writer.WriteAttributeString("TournamentType", "Singles");

        // The body must close every element it opens before it returns. Otherwise ActiveGames and
        // OnlineTranslation end up nested inside its last open element.
        writeBody(writer);

        writer.WriteStartElement("ActiveGames");
        writer.WriteEndElement();
        writer.WriteStartElement("OnlineTranslation");
        writer.WriteAttributeString("isActive", "0");
        writer.WriteEndElement();

        writer.WriteEndElement();
        // The writer may still be buffering output, and the using declaration disposes it only
        // when the method returns, which is after ToString. Flushing first puts all content into
        // the builder.
        writer.Flush();
        return sb.ToString();
    }

    /// <summary>
    /// Returns true only when flags exist and say there are no groups, no bracket and no
    /// round-robin final. A null flags result fails the property pattern and sends the tournament
    /// down the groups-and-finals path.
    /// </summary>
    private static bool IsSinglePoolRoundRobin(TournamentSchema schema)
    {
        var flags = TournamentFormatCatalog.GetFlags(schema.Type);
        return flags is { Groups: false, Bracket: false, FinalRr: false };
    }

    /// <summary>
    /// A double round robin is one whose flags report two round-robin cycles. Null flags count as a
    /// single round robin.
    /// </summary>
    private static bool IsDoubleRoundRobin(TournamentSchema schema) =>
        TournamentFormatCatalog.GetFlags(schema.Type) is { } flags && flags.Rr == 2;

    private static string ExportRoundRobin(
        TournamentModel tournament,
        TournamentSchema schema,
        List<DataProviders.Models.TournamentParticipantModel> participants,
        Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        const int poolSize = RoundRobinPlayerLimit;
        // The size check runs before the document is started, so an oversized pool raises an
        // exception instead of producing a partial document.
        if (participants.Count > poolSize)
        {
            throw new RttfExportException(
                $"TournamentManager supports at most {poolSize} players in a round-robin; " +
                $"this tournament has {participants.Count}.");
        }

        // A single round robin is written as the player list, one group holding the whole pool,
        // and a final stage listing the finished games.
        return WriteTournamentDocument(tournament, writer =>
        {
            WriteRoundRobinSchema(writer, schema, participants.Count);

            writer.WriteStartElement("Stages");
            WritePlayerListStage(writer, participants, infoByParticipant);
            WriteRoundRobinGroupStage(writer, tournament, participants, infoByParticipant, schema);
            WriteRoundRobinFinalStage(writer, tournament, infoByParticipant);
            writer.WriteEndElement();
        });
    }

    private static void WriteRoundRobinSchema(XmlWriter w, TournamentSchema schema, int playerCount)
    {
        // The places span the pool padded to a power of two.
        var places = RttfMath.NextPow2(playerCount);

        // The places list therefore spans the padded size, so 11 players give 16 places, each
        // mapped to final 1.
        w.WriteStartElement("TournamentSchema");
        w.WriteAttributeString("Name", "этапы");
        w.WriteAttributeString("PlayerCount", places.ToString(CultureInfo.InvariantCulture));

        w.WriteStartElement("StageSchema");
        w.WriteAttributeString("Type", "Group");
        w.WriteAttributeString("Name", "Круговая");
        w.WriteAttributeString("ShortName", "кр.");
        w.WriteAttributeString("Guid", Braced(GroupSchemaGuid));
        w.WriteAttributeString("MaxGroupCount", "1");
        w.WriteAttributeString("MaxPlayerCount", RoundRobinMaxPlayerCount.ToString(CultureInfo.InvariantCulture));
        w.WriteAttributeString("BuildingMode", "0");
        w.WriteAttributeString("UsePreviousStageGames", "0");
        // SeedingMode is the schema's Seeding enum written as its numeric byte value.
        w.WriteAttributeString("SeedingMode", ((byte)schema.Seeding).ToString(CultureInfo.InvariantCulture));
        w.WriteAttributeString("SequenceMethod", "1");

        w.WriteStartElement("Places");
        for (var place = 1; place <= places; place++)
        {
            WritePlaceItem(w, place, 1);
        }
        w.WriteEndElement();

        w.WriteStartElement("SubStages");
        w.WriteEndElement();

        w.WriteEndElement();
        w.WriteEndElement();
    }

    /// <summary>
    /// Writes Stage1 as one group containing every participant, with every match whose two sides
    /// are filled, whether finished or not.
    /// </summary>
    private static void WriteRoundRobinGroupStage(
        XmlWriter w,
        TournamentModel tournament,
        List<DataProviders.Models.TournamentParticipantModel> participants,
        Dictionary<int, RttfPlayerInfo> infoByParticipant,
        TournamentSchema schema)
    {
        w.WriteStartElement("Stage1");
        Val(w, "classIdentifier", "GroupStage");
        Val(w, "schema", Braced(GroupSchemaGuid));

        w.WriteStartElement("model");
        w.WriteStartElement("initData");
        Val(w, "GeneratorType", "0");
        Val(w, "GeneratorCount", "1");
        Val(w, "Seeding", ((byte)schema.Seeding).ToString(CultureInfo.InvariantCulture));
        Val(w, "GameOrder", "1");
        w.WriteEndElement();

        // Matches with no round sort last, and ordering by id settles ties so the game order is
        // stable from one export to the next.
        var roundGames = tournament.Matches
            .Where(m => m.Participant1Id is not null && m.Participant2Id is not null)
            .OrderBy(m => m.Round ?? int.MaxValue)
            .ThenBy(m => m.Id)
            .ToList();

        // Seats go rated before unrated, then by rating. Standings are computed over the same seat
        // list, so a match involving someone outside it adds no points.
        var seatOrder = SeatByRating(participants.Select(p => p.Id), infoByParticipant);
        var stats = ComputeGroupStandings(roundGames, seatOrder);

        // The whole pool is one group.
        w.WriteStartElement("groups");
        w.WriteStartElement("group0");
        Val(w, "Title", "1");
        // MaxPlayers is the number of players actually seated, not the 16-player cap.
        Val(w, "MaxPlayers", seatOrder.Count.ToString(CultureInfo.InvariantCulture));
        WriteGroupPlayers(w, seatOrder, stats, infoByParticipant);

        w.WriteStartElement("games");
        var gameIdx = 0;
        foreach (var m in roundGames)
        {
            // Every game in the single pool carries stage index 1.
            WriteGame(w, "game" + gameIdx++, m, infoByParticipant, 1);
        }
        w.WriteEndElement();

        // These four calls close group0, groups, model and Stage1, in that order.
        w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
    }

    /// <summary>
    /// The closing stage lists only games that ended: completed with both scores, or a walkover
    /// with a recorded winner. Each one is written as a plain TGame of stage 1.
    /// </summary>
    private static void WriteRoundRobinFinalStage(XmlWriter w, TournamentModel tournament, Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        w.WriteStartElement("Stage2");
        Val(w, "classIdentifier", "FinalStage");
        Val(w, "schema", "{00000000-0000-0000-0000-000000000000}");

        w.WriteStartElement("FinishedGames");
        foreach (var m in tournament.Matches
            .Where(m => m.Participant1Id is not null && m.Participant2Id is not null)
            .Where(m => m.Status == TournamentMatchStatus.Completed && m.Score1.HasValue && m.Score2.HasValue
                || m.Status == TournamentMatchStatus.Walkover && m.WalkoverWinnerId is not null)
            .OrderBy(m => m.Round ?? int.MaxValue)
            .ThenBy(m => m.Id))
        {
            var p1 = m.Participant1Id!.Value;
            var p2 = m.Participant2Id!.Value;
            // A walkover becomes W/L and a completed game its set counts, both from Participant1's
            // side.
            var (r1, r2) = SecondStageResult(m, p1, p2);
            WriteFinishedGame(w, "TGame", 1, null,
                PlayerRefValue(p1, infoByParticipant), PlayerRefValue(p2, infoByParticipant), r1, r2);
        }
        w.WriteEndElement();

        w.WriteEndElement();
    }

    // Double round robin: each leg is its own group stage, the second leg's schema nested under the first's.
    private static string ExportDoubleRoundRobin(
        TournamentModel tournament,
        TournamentSchema schema,
        List<DataProviders.Models.TournamentParticipantModel> participants,
        Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        const int poolSlots = RoundRobinPlayerLimit;
        // This is the same 16-player cap as the single round robin, also checked before any XML is
        // written.
        if (participants.Count > poolSlots)
        {
            throw new RttfExportException(
                $"TournamentManager supports at most {poolSlots} players in a round-robin; " +
                $"this tournament has {participants.Count}.");
        }

        // The legs are split once, and the same two lists feed both the leg stages and the
        // finished-games stage, so every game appears in exactly one leg.
        var (leg1, leg2) = SplitDoubleRoundRobinLegs(tournament);

        return WriteTournamentDocument(tournament, writer =>
        {
            WriteDoubleRoundRobinSchema(writer, schema);

            writer.WriteStartElement("Stages");
            WritePlayerListStage(writer, participants, infoByParticipant);
            // Stage1 and Stage2 are the two legs, with stage indices 1 and 2, and Stage3 lists
            // their finished games.
            WriteRoundRobinLegStage(writer, "Stage1", GroupSchemaGuid, leg1, 1, participants, infoByParticipant, schema);
            WriteRoundRobinLegStage(writer, "Stage2", SecondLegSchemaGuid, leg2, 2, participants, infoByParticipant, schema);
            WriteDoubleRoundRobinFinalStage(writer, "Stage3", leg1, leg2, infoByParticipant);
            writer.WriteEndElement();
        });
    }

    private static (List<DataProviders.Models.TournamentMatchModel> Leg1, List<DataProviders.Models.TournamentMatchModel> Leg2)
        SplitDoubleRoundRobinLegs(TournamentModel tournament)
    {
        // Only matches with both sides filled take part; the split is made on their round numbers.
        var roundGames = tournament.Matches
            .Where(m => m.Participant1Id is not null && m.Participant2Id is not null)
            .ToList();
        // With no matches the highest round is taken as 0, which avoids calling Max on an empty
        // sequence; both legs then come out empty.
        var totalRounds = roundGames.Count == 0 ? 0 : roundGames.Max(m => m.Round ?? 0);
        // The split falls at half the highest round. A highest round of 14 gives 7, so rounds 1–7
        // form leg 1 and 8–14 leg 2. A highest round of 15 also gives 7, and leg 2 then gets
        // rounds 8–15.
        var mid = totalRounds / 2;

        // A match with no round counts as round 0 for the split, so it lands in leg 1, but it
        // sorts last within that leg.
        var leg1 = roundGames.Where(m => (m.Round ?? 0) <= mid).OrderBy(m => m.Round ?? int.MaxValue).ThenBy(m => m.Id).ToList();
        var leg2 = roundGames.Where(m => (m.Round ?? 0) > mid).OrderBy(m => m.Round ?? int.MaxValue).ThenBy(m => m.Id).ToList();

        return (leg1, leg2);
    }

    /// <summary>
    /// PlayerCount is the fixed 16-slot grid rather than the number of participants. The second
    /// leg's StageSchema is written inside the first leg's SubStages.
    /// </summary>
    private static void WriteDoubleRoundRobinSchema(XmlWriter w, TournamentSchema schema)
    {
        w.WriteStartElement("TournamentSchema");
        w.WriteAttributeString("Name", "этапы");
        w.WriteAttributeString("PlayerCount", RoundRobinGridSize.ToString(CultureInfo.InvariantCulture));

        WriteRoundRobinLegSchema(w, GroupSchemaGuid, "1 круг", "1кр", leg2Schema =>
        {
            WriteRoundRobinLegSchema(leg2Schema, SecondLegSchemaGuid, "2 круг", "2кр", null);
        });

        w.WriteEndElement();
    }

    /// <summary>
    /// Writes one leg's group StageSchema with 16 places, all mapped to final 1. When nested is
    /// given, it writes child schemas inside SubStages before the element closes. SeedingMode is
    /// fixed at 1 here, while the leg stages write the schema's own Seeding value.
    /// </summary>
    private static void WriteRoundRobinLegSchema(
        XmlWriter w, Guid schemaGuid, string name, string shortName, Action<XmlWriter>? nested)
    {
        w.WriteStartElement("StageSchema");
        w.WriteAttributeString("Type", "Group");
        w.WriteAttributeString("Name", name);
        w.WriteAttributeString("ShortName", shortName);
        w.WriteAttributeString("Guid", Braced(schemaGuid));
        w.WriteAttributeString("MaxGroupCount", "1");
        w.WriteAttributeString("MaxPlayerCount", RoundRobinMaxPlayerCount.ToString(CultureInfo.InvariantCulture));
        w.WriteAttributeString("BuildingMode", "0");
        w.WriteAttributeString("UsePreviousStageGames", "0");
        w.WriteAttributeString("SeedingMode", "1");
        w.WriteAttributeString("SequenceMethod", "1");

        w.WriteStartElement("Places");
        for (var place = 1; place <= RoundRobinGridSize; place++)
        {
            WritePlaceItem(w, place, 1);
        }
        w.WriteEndElement();

        w.WriteStartElement("SubStages");
        // A null nested action leaves SubStages empty; the second leg passes null, so nesting
        // stops one level down.
        nested?.Invoke(w);
        w.WriteEndElement();

        w.WriteEndElement();
    }

    /// <summary>
    /// Writes one leg as a group stage. Every participant is seated, but standings come only from
    /// that leg's games, so points start again from zero in leg 2.
    /// </summary>
    private static void WriteRoundRobinLegStage(
        XmlWriter w,
        string stageTag,
        Guid schemaGuid,
        List<DataProviders.Models.TournamentMatchModel> legMatches,
        int stageIndex,
        List<DataProviders.Models.TournamentParticipantModel> participants,
        Dictionary<int, RttfPlayerInfo> infoByParticipant,
        TournamentSchema schema)
    {
        w.WriteStartElement(stageTag);
        Val(w, "classIdentifier", "GroupStage");
        Val(w, "schema", Braced(schemaGuid));

        w.WriteStartElement("model");
        w.WriteStartElement("initData");
        Val(w, "GeneratorType", "0");
        Val(w, "GeneratorCount", "1");
        Val(w, "Seeding", ((byte)schema.Seeding).ToString(CultureInfo.InvariantCulture));
        Val(w, "GameOrder", "1");
        w.WriteEndElement();

        // Both legs seat the full participant list in the same rating order, so a player holds the
        // same seat in each leg.
        var seatOrder = SeatByRating(participants.Select(p => p.Id), infoByParticipant);
        var stats = ComputeGroupStandings(legMatches, seatOrder);

        w.WriteStartElement("groups");
        w.WriteStartElement("group0");
        Val(w, "Title", "1");
        Val(w, "MaxPlayers", seatOrder.Count.ToString(CultureInfo.InvariantCulture));
        WriteGroupPlayers(w, seatOrder, stats, infoByParticipant);

        w.WriteStartElement("games");
        var gameIdx = 0;
        foreach (var m in legMatches)
        {
            // Games are numbered from game0 within the leg and tagged with the leg's stage index.
            WriteGame(w, "game" + gameIdx++, m, infoByParticipant, stageIndex);
        }
        w.WriteEndElement();

        w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
    }

    private static void WriteDoubleRoundRobinFinalStage(
        XmlWriter w,
        string stageTag,
        List<DataProviders.Models.TournamentMatchModel> leg1,
        List<DataProviders.Models.TournamentMatchModel> leg2,
        Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        w.WriteStartElement(stageTag);
        Val(w, "classIdentifier", "FinalStage");
        Val(w, "schema", "{00000000-0000-0000-0000-000000000000}");

        w.WriteStartElement("FinishedGames");
        // Leg 1 finished games are written before leg 2, each tagged with its own leg's stage
        // index.
        WriteLegFinishedGames(w, leg1, 1, infoByParticipant);
        WriteLegFinishedGames(w, leg2, 2, infoByParticipant);
        w.WriteEndElement();

        w.WriteEndElement();
    }

    private static void WriteLegFinishedGames(
        XmlWriter w,
        List<DataProviders.Models.TournamentMatchModel> legMatches,
        int stageIndex,
        Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        // The leg lists already exclude matches with an empty side, and the null-forgiving reads
        // below depend on that. This filter keeps only games that actually ended.
        foreach (var m in legMatches
            .Where(m => m.Status == TournamentMatchStatus.Completed && m.Score1.HasValue && m.Score2.HasValue
                || m.Status == TournamentMatchStatus.Walkover && m.WalkoverWinnerId is not null)
            .OrderBy(m => m.Round ?? int.MaxValue)
            .ThenBy(m => m.Id))
        {
            var p1 = m.Participant1Id!.Value;
            var p2 = m.Participant2Id!.Value;
            var (r1, r2) = SecondStageResult(m, p1, p2);
            WriteFinishedGame(w, "TGame", stageIndex, null,
                PlayerRefValue(p1, infoByParticipant), PlayerRefValue(p2, infoByParticipant), r1, r2);
        }
    }

    /// <summary>Resolves the schema's finals.</summary>
    private static IReadOnlyList<TournamentFinal> EffectiveFinals(TournamentSchema schema) => SchemaFinals.FinalsOf(schema);

    // ---------------------------------------------------------------- finals

    /// <summary>Builds each final's <c>FinalStageInfo</c>: bracket finals get a bracket, round-robin finals a group.</summary>
    private static IReadOnlyList<FinalStageInfo> BuildFinals(
        TournamentModel tournament,
        IReadOnlyList<TournamentFinal> finals,
        Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        // The schema is known to be set here because Export checked it before calling.
        var schema = tournament.Schema!;
        // Group sizes are recovered again rather than passed in. SchemaFinals.FinalsSplit turns
        // them into per-final place counts, held in split.Totals.
        var recovered = RecoverGroupSizes(tournament);
        var split = SchemaFinals.FinalsSplit(recovered, schema);
        // Each final's first overall place is one past all places taken by the finals before it.
        // For example, Totals [8, 4, 4] give base offsets 1, 9 and 13.
        var baseOffset = new int[finals.Count];
        for (var i = 0; i < finals.Count; i++)
        {
            baseOffset[i] = 1 + split.Totals.Take(i).Sum();
        }
        // Round-robin finals get their games from connected groups of players, and bracket finals
        // from linked knock-out games. Both partitions are keyed by the final's position in the
        // list.
        var rrByFinal = PartitionRrFinals(tournament, finals);
        var secondByFinal = PartitionSecondStageByFinal(tournament, finals, baseOffset, split.Totals);
        // When no final has any recorded game, every final is emitted as an empty stage. Once any
        // final has games, finals without games are left out entirely.
        var anyFinalHasGames = rrByFinal.Values.Any(v => v.Count > 0) || secondByFinal.Values.Any(v => v.Count > 0);
        var stages = new List<FinalStageInfo>();
        // Stage indices start at 2, after the player list and the group stage, and advance only
        // for finals actually added. Skipped finals therefore leave no gap in the Stage numbering,
        // while Index keeps each final's position in the schema.
        var stageIndex = 2;
        for (var i = 0; i < finals.Count; i++)
        {
            // Finals past the end of the GUID list reuse its last entry, so a fifth final gets the
            // fourth GUID.
            var guid = FinalSchemaGuids[Math.Min(i, FinalSchemaGuids.Length - 1)];
            if (finals[i].Kind == FinalKind.RoundRobin)
            {
                // A round-robin final with no entry in the partition gets an empty game list. It
                // is still emitted when no final has games at all.
                var rr = rrByFinal.GetValueOrDefault(i) ?? [];
                if (!anyFinalHasGames || rr.Count > 0)
                {
                    stages.Add(BuildRrFinal(tournament, finals[i], i, stageIndex++, guid, rr, split, recovered));
                }
                continue;
            }

            var real = secondByFinal.GetValueOrDefault(i) ?? new List<DataProviders.Models.TournamentMatchModel>();
            if (anyFinalHasGames && real.Count == 0)
            {
                continue;
            }

            // The first final reads its entry games from the upper bracket, and every other final
            // from the lower bracket.
            var (inputs, resolve) = BuildBracketInputs(real, i == 0);
            var placement = finals[i].Placement;
            var bracket = RttfBracketBuilder.Build(inputs, resolve, placement);
            // Once the builder has laid out the bracket, placed participants and scores are
            // written onto its nodes using this final's base offset.
            SeatPlaceTerminals(bracket, real, tournament, baseOffset[i], infoByParticipant);
            stages.Add(new FinalBracket(i, stageIndex++, baseOffset[i], split.Totals[i], placement, guid, bracket, real));
        }
        return stages;
    }

    private static bool IsRrMatch(DataProviders.Models.TournamentMatchModel m)
    {
        // A round-robin final game has both sides filled and a positive round. It awards no place,
        // feeds no other game through either the id or the navigation form of either link, and is
        // not in the Final bracket.
        return m.Round is > 0
            && m.PlaceAwarded is null
            && m.NextMatchId is null
            && m.NextMatch is null
            && m.LoserNextMatchId is null
            && m.LoserNextMatch is null
            && m.Bracket != BracketKind.Final
            && m.Participant1Id is not null
            && m.Participant2Id is not null;
    }

    /// <summary>
    ///     Assigns the round-robin final games to the round-robin finals: each connected set of players over those games
    ///     is one final's group, the group holding the highest-rated player going to the first round-robin final.
    /// </summary>
    private static Dictionary<int, List<DataProviders.Models.TournamentMatchModel>> PartitionRrFinals(
        TournamentModel tournament, IReadOnlyList<TournamentFinal> finals)
    {
        // These are the round-robin finals in schema order; components are handed to them in this
        // order.
        var rrIndicesInOrder = Enumerable.Range(0, finals.Count).Where(i => finals[i].Kind == FinalKind.RoundRobin).ToList();
        var result = new Dictionary<int, List<DataProviders.Models.TournamentMatchModel>>();
        if (rrIndicesInOrder.Count == 0)
        {
            return result;
        }

        // With no qualifying games there is nothing to hand out, and every round-robin final is
        // left without an entry.
        var rrMatches = tournament.Matches.Where(IsRrMatch).ToList();
        if (rrMatches.Count == 0)
        {
            return result;
        }

        // Round-robin games are played within one group's own participants, so a connected component over the
        // games is exactly that group.
        var components = ParticipantComponents(rrMatches);

        // Ratings come from the participant records. A component member not found here, such as a
        // removed participant, rates as int.MinValue and cannot raise its component's top rating.
        var byId = tournament.Participants
            .Where(p => !p.RemovedAt.HasValue)
            .ToDictionary(p => p.Id);
        int Top(HashSet<int> ids)
        {
            int Rating(int id) =>
                byId.TryGetValue(id, out var p) ? BracketBuilder.ParticipantRating(p) : int.MinValue;
            return ids.Max(Rating);
        }

        // Components are ranked by their best player's rating, with ties broken by the lowest
        // participant id. For example, components topped by 2100 and 1800 go to the first and
        // second round-robin finals. Components beyond the number of round-robin finals are
        // dropped, and surplus finals get no entry.
        var ordered = components.OrderByDescending(c => Top(c.ParticipantIds)).ThenBy(c => c.ParticipantIds.Min()).ToList();
        for (var k = 0; k < ordered.Count && k < rrIndicesInOrder.Count; k++)
        {
            result[rrIndicesInOrder[k]] = ordered[k].Games;
        }
        return result;
    }

    /// <summary>
    /// Groups matches into sets of participants connected through shared games, using a union-find
    /// over participant ids, and returns each set together with its games.
    /// </summary>
    private static List<(HashSet<int> ParticipantIds, List<DataProviders.Models.TournamentMatchModel> Games)> ParticipantComponents(
        IReadOnlyList<DataProviders.Models.TournamentMatchModel> matches)
    {
        var parent = new Dictionary<int, int>();
        // Find registers an unseen id as its own root and halves the path at each step, which
        // shortens later lookups without changing the root it returns.
        int Find(int x)
        {
            parent.TryAdd(x, x);
            while (parent[x] != x)
            {
                parent[x] = parent[parent[x]];
                x = parent[x];
            }
            return x;
        }
        // Union hangs a's root under b's root. The direction makes no difference to which ids end
        // up together.
        void Union(int a, int b) => parent[Find(a)] = Find(b);

        // All unions finish before any grouping starts, so the roots read in the second pass are
        // final.
        foreach (var m in matches)
        {
            Union(m.Participant1Id!.Value, m.Participant2Id!.Value);
        }

        var components = new Dictionary<int, (HashSet<int> Ids, List<DataProviders.Models.TournamentMatchModel> Games)>();
        foreach (var m in matches)
        {
            // Each match is filed under its first participant's root. The second participant
            // shares that root once the unions are done.
            var root = Find(m.Participant1Id!.Value);
            if (!components.TryGetValue(root, out var c))
            {
                c = (new HashSet<int>(), []);
                components[root] = c;
            }
            c.Ids.Add(m.Participant1Id!.Value);
            c.Ids.Add(m.Participant2Id!.Value);
            c.Games.Add(m);
        }
        return components.Values.ToList();
    }

    private static FinalGroup BuildRrFinal(
        TournamentModel tournament,
        TournamentFinal final,
        int index,
        int stageIndex,
        Guid guid,
        IReadOnlyList<DataProviders.Models.TournamentMatchModel> rrMatches,
        SchemaFinals.FinalsSplitResult split,
        IReadOnlyList<int> sizes)
    {
        // The field is seated by rating; a carrying final also takes the finished group games played within its field.
        var byIdAll = tournament.Participants
            .Where(p => !p.RemovedAt.HasValue)
            .ToDictionary(p => p.Id);
        // The field is every participant who appears in the final's games, highest participant
        // rating first and then by id. This order later serves as the seat order for both the
        // standings and the players list. For example, ids 5 (1500), 2 (1500) and 9 (1700) are
        // seated as 9, 2, 5.
        var field = rrMatches
            .SelectMany(m => new[] { m.Participant1Id!.Value, m.Participant2Id!.Value })
            .Distinct()
            .OrderByDescending(id => byIdAll.TryGetValue(id, out var p) ? BracketBuilder.ParticipantRating(p) : int.MinValue)
            .ThenBy(id => id)
            .ToList();
        var fieldSet = field.ToHashSet();
        // Carried games are group-round games between two field members that ended as completed or
        // walkover. This lets the final's standings include results already played in the groups.
        var carried = final.Carry
            ? tournament.Matches.Where(m => GroupRoundCoding.IsGroupRound(m.Round)
                                            && m.Participant1Id is int a && fieldSet.Contains(a)
                                            && m.Participant2Id is int b && fieldSet.Contains(b)
                                            && m.Status is TournamentMatchStatus.Completed or TournamentMatchStatus.Walkover).ToList()
            : [];

        // Index is the final's position among the schema's finals, which is separate from its
        // stage index.
        return new FinalGroup(index, stageIndex, guid, field, rrMatches, carried);
    }

    /// <summary>Recovers each group's size from the recorded group games: the number of distinct participants per group.</summary>
    private static IReadOnlyList<int> RecoverGroupSizes(TournamentModel tournament)
    {
        // Collects, for each group number decoded from the round, the distinct participants seen
        // in that group's games. Empty sides are skipped.
        var parts = new Dictionary<int, HashSet<int>>();
        foreach (var m in tournament.Matches)
        {
            if (!GroupRoundCoding.IsGroupRound(m.Round))
            {
                continue;
            }
            var g = GroupRoundCoding.GroupOf(m.Round!.Value);
            if (!parts.TryGetValue(g, out var ids)) parts[g] = ids = new HashSet<int>();
            if (m.Participant1Id is int p1) ids.Add(p1);
            if (m.Participant2Id is int p2) ids.Add(p2);
        }
        // Sizes are listed by ascending group number. A group with no recorded games does not
        // appear in the list at all.
        return parts.OrderBy(kv => kv.Key).Select(kv => kv.Value.Count).ToList();
    }

    /// <summary>
    ///     Partitions the recorded knock-out games per final: games linked by their next-match pointers form one
    ///     component, which goes to the final whose place range holds the component's awarded place (the grand
    ///     final's component to the first final).
    /// </summary>
    private static Dictionary<int, List<DataProviders.Models.TournamentMatchModel>> PartitionSecondStageByFinal(
        TournamentModel tournament,
        IReadOnlyList<TournamentFinal> finals,
        int[] baseOffset,
        IReadOnlyList<int> totals)
    {
        // Every non-group match is a candidate. When a round-robin final exists, its games are
        // taken out here so they are not also placed into a bracket.
        var real = tournament.Matches
            .Where(m => !GroupRoundCoding.IsGroupRound(m.Round))
            .ToList();
        var anyRr = finals.Any(f => f.Kind == FinalKind.RoundRobin);
        var realGames = real.Where(m => !anyRr || !IsRrMatch(m)).ToList();
        // This set is used for membership tests, so links that point outside the candidates, such
        // as to group games or removed round-robin games, do not join components.
        var realSet = new HashSet<DataProviders.Models.TournamentMatchModel>(realGames);
        // A union-find over match objects. Roots are tested with ReferenceEquals, so a root is a
        // match mapped to itself, not just to an equal one.
        var uf = new Dictionary<DataProviders.Models.TournamentMatchModel, DataProviders.Models.TournamentMatchModel>();
        DataProviders.Models.TournamentMatchModel Find(DataProviders.Models.TournamentMatchModel x)
        {
            uf.TryAdd(x, x);
            while (!ReferenceEquals(uf[x], x))
            {
                uf[x] = uf[uf[x]];
                x = uf[x];
            }
            return x;
        }
        void Union(DataProviders.Models.TournamentMatchModel a, DataProviders.Models.TournamentMatchModel b) => uf[Find(a)] = Find(b);
        // Games joined through winner or loser links form one component, which is one bracket
        // tree. Calling Find(m) first registers a game even when it has no links, so it forms a
        // component of its own.
        foreach (var m in realGames)
        {
            Find(m);
            var target = m.NextMatch;
            if (target is not null && realSet.Contains(target)) Union(m, target);
            var loser = m.LoserNextMatch;
            if (loser is not null && realSet.Contains(loser)) Union(m, loser);
        }
        var componentIdOf = new Dictionary<DataProviders.Models.TournamentMatchModel, int>();
        // A component's final comes from a game that ends it. A Final-bracket game sends the
        // component to final 0, and a place-awarding game with no next match sends it to the final
        // whose place range holds that place. If several such games mark one component, the last
        // one read wins.
        foreach (var m in realGames)
        {
            int? finalIndex = m.Bracket == BracketKind.Final
                ? 0
                : m.PlaceAwarded is byte p && m.NextMatchId is null && m.NextMatch is null ? FinalOfPlace(p) : null;
            if (finalIndex is int fi)
            {
                componentIdOf[Find(m)] = fi;
            }
        }

        // Finds the final whose range baseOffset[j] to baseOffset[j]+totals[j]-1 contains the
        // place. For example, with offsets [1, 9] and totals [8, 4], place 11 falls in 9–12 and
        // gives final 1. A place beyond every range falls back to final 0.
        int FinalOfPlace(int place)
        {
            for (var j = 0; j < baseOffset.Length; j++)
            {
                if (place >= baseOffset[j] && place <= baseOffset[j] + totals[j] - 1)
                {
                    return j;
                }
            }
            return 0;
        }

        var result = new Dictionary<int, List<DataProviders.Models.TournamentMatchModel>>();
        foreach (var m in realGames)
        {
            // Components that no game marked go to final 0.
            var fj = componentIdOf.GetValueOrDefault(Find(m), 0);
            if (!result.TryGetValue(fj, out var list))
            {
                result[fj] = list = [];
            }
            list.Add(m);
        }
        return result;
    }

    private static void WriteSchema(
        XmlWriter w,
        TournamentSchema schema,
        int playerCount,
        int maxGroupSize,
        IReadOnlyList<TournamentFinal> finals,
        IReadOnlyList<FinalStageInfo> finalStages)
    {
        // With one final or none, the final's schema takes the plain names and every place goes to
        // final 1.
        var singleFinal = finalStages.Count <= 1;
        w.WriteStartElement("TournamentSchema");
        w.WriteAttributeString("Name", "этапы");
        // When the only stage is a bracket, PlayerCount is that bracket's slot count. Otherwise it
        // is the number of active participants.
        var schemaPlayers = finalStages is [FinalBracket firstFinal] ? firstFinal.Bracket.Slots : playerCount;
        w.WriteAttributeString("PlayerCount", schemaPlayers.ToString(CultureInfo.InvariantCulture));

        w.WriteStartElement("StageSchema");
        w.WriteAttributeString("Type", "Group");
        w.WriteAttributeString("Name", "Группы");
        w.WriteAttributeString("ShortName", "гр.");
        w.WriteAttributeString("Guid", Braced(GroupSchemaGuid));
        // The group limits come from the schema's configured values, while Places below uses the
        // largest recovered group size.
        w.WriteAttributeString("MaxGroupCount", schema.GroupCount.ToString(CultureInfo.InvariantCulture));
        w.WriteAttributeString("MaxPlayerCount", schema.GroupSize.ToString(CultureInfo.InvariantCulture));
        w.WriteAttributeString("BuildingMode", "0");
        w.WriteAttributeString("UsePreviousStageGames", "0");
        w.WriteAttributeString("SeedingMode", ((byte)schema.Seeding).ToString(CultureInfo.InvariantCulture));
        w.WriteAttributeString("SequenceMethod", "1");

        WritePlaces(w, finals, finalStages, playerCount, maxGroupSize);

        // Each final's StageSchema is nested in the group StageSchema's SubStages, in the same
        // order as the final stages are written.
        w.WriteStartElement("SubStages");
        foreach (var final in finalStages)
        {
            switch (final)
            {
                case FinalBracket fb:
                    WriteBracketStageSchema(w, fb, singleFinal);
                    break;
                case FinalGroup fg:
                    WriteRrFinalStageSchema(w, fg, singleFinal);
                    break;
            }
        }
        w.WriteEndElement();

        // The group stage is the outermost schema element; SubStages live inside it.
        w.WriteEndElement();
        w.WriteEndElement();
    }

    /// <summary>
    /// A round-robin final's schema is a one-group stage sized to its field, with one place per
    /// field member, all mapped to final 1. With several finals, the name and short name carry the
    /// final's 1-based position. UsePreviousStageGames is 1 exactly when group games are carried
    /// into it.
    /// </summary>
    private static void WriteRrFinalStageSchema(XmlWriter w, FinalGroup fg, bool singleFinal)
    {
        w.WriteStartElement("StageSchema");
        w.WriteAttributeString("Type", "Group");
        w.WriteAttributeString("Name", singleFinal ? "Финал" : $"Финал {fg.Index + 1}");
        w.WriteAttributeString("ShortName", singleFinal ? "фин." : $"{fg.Index + 1} фин.");
        w.WriteAttributeString("Guid", Braced(fg.SchemaGuid));
        w.WriteAttributeString("MaxGroupCount", "1");
        w.WriteAttributeString("MaxPlayerCount", fg.Field.Count.ToString(CultureInfo.InvariantCulture));
        w.WriteAttributeString("BuildingMode", "0");
        w.WriteAttributeString("UsePreviousStageGames", fg.CarriedGroupMatches.Count > 0 ? "1" : "0");
        w.WriteAttributeString("SeedingMode", "1");
        w.WriteAttributeString("SequenceMethod", "1");

        w.WriteStartElement("Places");
        for (var place = 1; place <= fg.Field.Count; place++)
        {
            WritePlaceItem(w, place, 1);
        }
        w.WriteEndElement();

        w.WriteStartElement("SubStages");
        w.WriteEndElement();

        w.WriteEndElement();
    }

    /// <summary>
    /// BracketType is 1 for AllConnected placement and 0 for any other mode. The remaining
    /// attributes are constants, and SubStages stays empty.
    /// </summary>
    private static void WriteBracketStageSchema(XmlWriter w, FinalBracket fb, bool singleFinal)
    {
        w.WriteStartElement("StageSchema");
        w.WriteAttributeString("Type", "Bracket");
        w.WriteAttributeString("Name", singleFinal ? "Плей-офф" : $"Финал {fb.Index + 1}");
        w.WriteAttributeString("ShortName", singleFinal ? "п/о" : $"{fb.Index + 1} фин.");
        w.WriteAttributeString("Guid", Braced(fb.SchemaGuid));
        w.WriteAttributeString("BracketType", fb.Placement == PlacementMode.AllConnected ? "1" : "0");
        w.WriteAttributeString("WithThirdPlaceGame", "0");
        w.WriteAttributeString("MixedFactor", "2");
        w.WriteAttributeString("MaxLoosingCount", "0");
        w.WriteStartElement("SubStages");
        w.WriteEndElement();

        w.WriteEndElement();
    }

    private static void WritePlaces(
        XmlWriter w,
        IReadOnlyList<TournamentFinal>? finals,
        IReadOnlyList<FinalStageInfo> finalStages,
        int playerCount,
        int maxGroupSize)
    {
        w.WriteStartElement("Places");
        // With at most one final, places 1 to playerCount all go to final 1.
        if (finalStages.Count <= 1)
        {
            for (var p = 1; p <= playerCount; p++)
            {
                WritePlaceItem(w, p, 1);
            }
        }
        else
        {
            // With several finals, places are counted within a group. Place p goes to the final
            // whose slice covers it, and a place no final covers gets no Item. For example, if
            // FinalPlaces gave final 0 places 1–2 and final 1 places 3–4 for groups of 4, the
            // Items would be (1,1), (2,1), (3,2) and (4,2).
            for (var place = 1; place <= maxGroupSize; place++)
            {
                var fj = FinalForGroupPlace(finals!, place, maxGroupSize);
                if (fj is int fjNotNull)
                {
                    WritePlaceItem(w, place, fjNotNull + 1);
                }
            }
        }
        w.WriteEndElement();
    }

    private static void WritePlaceItem(XmlWriter w, int place, int finalNumber)
    {
        w.WriteStartElement("Item");
        w.WriteAttributeString("Place", place.ToString(CultureInfo.InvariantCulture));
        w.WriteAttributeString("Final", finalNumber.ToString(CultureInfo.InvariantCulture));
        w.WriteEndElement();
    }

    /// <summary>
    /// Returns the first final whose non-empty slice of group places contains the place, or null if
    /// none does. The Final number written for it is this index plus one.
    /// </summary>
    private static int? FinalForGroupPlace(IReadOnlyList<TournamentFinal> finals, int place, int groupSize)
    {
        for (var fj = 0; fj < finals.Count; fj++)
        {
            var slice = SchemaFinals.FinalPlaces(finals, fj, groupSize);
            if (place >= slice.Lo && place <= slice.Hi && slice.N > 0)
            {
                return fj;
            }
        }
        return null;
    }

    // ---------------------------------------------------------------- player list

    private static void WritePlayerListStage(
        XmlWriter w,
        List<DataProviders.Models.TournamentParticipantModel> participants,
        Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        // Stage0 lists the active participants in their stored order as player0, player1 and so
        // on. The group stages seat them separately by rating.
        w.WriteStartElement("Stage0");
        Val(w, "classIdentifier", "PlayerListStage");
        Val(w, "schema", Braced(PlayerListSchemaGuid));
        w.WriteStartElement("players");

        var i = 0;
        foreach (var participant in participants)
        {
            // Every participant passed in has an entry, because Export builds the map from this
            // same list.
            var info = infoByParticipant[participant.Id];
            w.WriteStartElement("player" + i++);
            WritePlayerBody(w, info);
            w.WriteEndElement();
        }

        w.WriteEndElement();

        // The three other player lists are written empty.
        foreach (var listTag in new[] { "leftPlayers", "playersToFirstFinal", "playersOutOfContest" })
        {
            w.WriteStartElement(listTag);
            w.WriteEndElement();
        }

        WriteEmptyPrizeFund(w);
        w.WriteEndElement();
    }

    private static void WritePlayerBody(XmlWriter w, RttfPlayerInfo info)
    {
        // A rated player's current rating is also written as the pair rating, with the other two
        // ratings set to zero. An unrated player gets a CurrentRating of 100 and no other rating
        // fields.
        if (info.IsRated)
        {
            var rating = info.CurrentRating.ToString(CultureInfo.InvariantCulture);
            Val(w, "CurrentRating", rating);
            Val(w, "PingPongRating", "0");
            Val(w, "PairRating", rating);
            Val(w, "RocketlonRating", "0");
        }
        else
        {
            Val(w, "CurrentRating", "100");
        }
        // Every later player reference in the document finds this player through the braced GUID
        // written here.
        Val(w, "GUID", Braced(info.Guid));
        Val(w, "LastPlayedTime", "0");
        Val(w, "Fee", "0");
        Val(w, "Color", "-16777208");
        Val(w, "BgColor", "16777215");
        Val(w, "FamilyName", info.FamilyName);
        Val(w, "Name", info.Name);
        Val(w, "Patronimyc", info.Patronymic);
        Val(w, "ExternalId", info.ExternalId);
        Val(w, "City", info.City);
        Val(w, "BirthYear", info.BirthYear);
        Val(w, "MainHand", "1");
        Val(w, "IsNovice", "0");
    }

    private static void WriteEmptyPrizeFund(XmlWriter w)
    {
        // The prize fund is written with zero percentage and amount and six zeroed items.
        w.WriteStartElement("prizeFund");
        Val(w, "proc", "0");
        Val(w, "amount", "0");
        w.WriteStartElement("items");
        for (var i = 0; i < 6; i++)
        {
            w.WriteStartElement("item");
            Val(w, "proc", "0");
            Val(w, "amount", "0");
            w.WriteEndElement();
        }
        w.WriteEndElement();
        w.WriteEndElement();
    }

    // ---------------------------------------------------------------- group / final stage

    private static void WriteGroupStage(XmlWriter w, TournamentModel tournament, Dictionary<int, RttfPlayerInfo> infoByParticipant, TournamentSchema schema)
    {
        // Only group-round games count. Groups are discovered from these games, so a group with no
        // recorded games is not written.
        var roundGames = tournament.Matches.Where(m => GroupRoundCoding.IsGroupRound(m.Round)).ToList();

        w.WriteStartElement("Stage1");
        Val(w, "classIdentifier", "GroupStage");
        Val(w, "schema", Braced(GroupSchemaGuid));

        w.WriteStartElement("model");
        w.WriteStartElement("initData");
        Val(w, "GeneratorType", "0");
        Val(w, "GeneratorCount", "1");
        Val(w, "Seeding", ((byte)schema.Seeding).ToString(CultureInfo.InvariantCulture));
        Val(w, "GameOrder", "1");
        w.WriteEndElement();

        w.WriteStartElement("groups");
        var groupIdx = 0;
        // Groups are written in ascending group number. The element suffix counts 0, 1, 2 and so
        // on, while Title carries the decoded group number.
        foreach (var grp in roundGames.GroupBy(m => GroupRoundCoding.GroupOf(m.Round!.Value)).OrderBy(g => g.Key))
        {
            WriteGroup(w, groupIdx++, grp.Key, grp.ToList(), infoByParticipant);
        }
        w.WriteEndElement();

        w.WriteEndElement();
        w.WriteEndElement();
    }

    /// <summary>
    ///     Orders a set of participants for seating: rated before unrated, highest rating first, ties broken by id;
    ///     participants without player info are left out.
    /// </summary>
    private static List<int> SeatByRating(IEnumerable<int> participantIds, Dictionary<int, RttfPlayerInfo> infoByParticipant) =>
        [.. participantIds.OrderByDescending(id => infoByParticipant.GetValueOrDefault(id)?.IsRated ?? false)
            .ThenByDescending(id => infoByParticipant.GetValueOrDefault(id)?.CurrentRating ?? double.MinValue)
            .ThenBy(id => id)
            // No record at all: nothing to write as a seat.
            .Where(id => infoByParticipant.ContainsKey(id))];

    /// <summary>
    /// Writes the seated players in seat order, with their points as Score and their standing as
    /// GroupRating; win and loss counts are written as zero. Every seat has a stats entry, because
    /// ComputeGroupStandings builds its dictionary from the same seat list.
    /// </summary>
    private static void WriteGroupPlayers(XmlWriter w, IReadOnlyList<int> seatOrder, Dictionary<int, GroupStat> stats, Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        w.WriteStartElement("players");
        var i = 0;
        foreach (var participantId in seatOrder)
        {
            var info = infoByParticipant[participantId];
            var stat = stats[participantId];
            w.WriteStartElement("player" + i++);
            Val(w, "guid", Braced(info.Guid));
            w.WriteStartElement("score");
            Val(w, "Score", stat.Points.ToString(CultureInfo.InvariantCulture));
            Val(w, "GroupRating", stat.Rank.ToString(CultureInfo.InvariantCulture));
            Val(w, "WinCount", "0");
            Val(w, "LooseCount", "0");
            Val(w, "WinCountGame", "0");
            Val(w, "LooseCountGame", "0");
            Val(w, "ConflictRating", "0");
            Val(w, "HasConflict", "false");
            Val(w, "ConflictResolved", "false");
            w.WriteEndElement();
            w.WriteEndElement();
        }
        w.WriteEndElement();
    }

    private static void WriteGroup(XmlWriter w, int groupIdx, int groupNumber, List<DataProviders.Models.TournamentMatchModel> matches, Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        // Games are ordered by their round within the group, then by id.
        var roundGames = matches.OrderBy(m => GroupRoundCoding.RoundWithinGroupOf(m.Round!.Value)).ThenBy(m => m.Id).ToList();

        // A group's members are whoever appears in its games. Empty sides are skipped, and members
        // without player info are then dropped by SeatByRating.
        var participantIds = new HashSet<int>();
        foreach (var match in roundGames)
        {
            if (match.Participant1Id is int p1)
            {
                participantIds.Add(p1);
            }
            if (match.Participant2Id is int p2)
            {
                participantIds.Add(p2);
            }
        }

        var seatOrder = SeatByRating(participantIds, infoByParticipant);
        var stats = ComputeGroupStandings(roundGames, seatOrder);

        w.WriteStartElement("group" + groupIdx);
        Val(w, "Title", groupNumber.ToString(CultureInfo.InvariantCulture));
        Val(w, "MaxPlayers", seatOrder.Count.ToString(CultureInfo.InvariantCulture));
        WriteGroupPlayers(w, seatOrder, stats, infoByParticipant);

        w.WriteStartElement("games");
        var gameIdx = 0;
        foreach (var m in roundGames)
        {
            // Group games carry stage index 1.
            WriteGame(w, "game" + gameIdx++, m, infoByParticipant, 1);
        }
        w.WriteEndElement();

        w.WriteEndElement();
    }

    /// <summary>
    ///     Writes a round-robin final's own group - its round-robin games first, then the carried group games -
    ///     with standings computed over both.
    /// </summary>
    private static void WriteRrFinalStage(XmlWriter w, FinalGroup fg, Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        // The field's rating order is passed as the seat order, so it breaks any ties left after
        // points and sets.
        var stats = ComputeGroupStandings([.. fg.RrMatches, .. fg.CarriedGroupMatches], fg.Field);

        w.WriteStartElement($"Stage{fg.StageIndex}");
        Val(w, "classIdentifier", "GroupStage");
        Val(w, "schema", Braced(fg.SchemaGuid));

        w.WriteStartElement("model");
        w.WriteStartElement("initData");
        Val(w, "GeneratorType", "0");
        Val(w, "GeneratorCount", "1");
        // Seeding is fixed at 1 for a round-robin final, instead of the schema's seeding.
        Val(w, "Seeding", "1");
        Val(w, "GameOrder", "1");
        w.WriteEndElement();

        w.WriteStartElement("groups");
        w.WriteStartElement("group0");
        // The group title is the final's 1-based position among the finals.
        Val(w, "Title", (fg.Index + 1).ToString(CultureInfo.InvariantCulture));
        Val(w, "MaxPlayers", fg.Field.Count.ToString(CultureInfo.InvariantCulture));
        WriteGroupPlayers(w, fg.Field, stats, infoByParticipant);

        w.WriteStartElement("games");
        var gameIdx = 0;
        // The final's own games come first, ordered by round then id and tagged with the final's
        // stage index. Carried group games follow by id with no stage index, which makes WriteGame
        // leave out StageIndex and add an out-of-contest flag instead.
        foreach (var m in fg.RrMatches.OrderBy(m => m.Round).ThenBy(m => m.Id))
        {
            WriteGame(w, "game" + gameIdx++, m, infoByParticipant, fg.StageIndex);
        }
        foreach (var m in fg.CarriedGroupMatches.OrderBy(m => m.Id))
        {
            WriteGame(w, "game" + gameIdx++, m, infoByParticipant, null);
        }
        w.WriteEndElement();

        w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
    }

    /// <summary>
    ///     Computes group standings: two points per win and one per loss, sets counted from completed games only;
    ///     ranked by points, then set difference, then sets won, then seat order, then id.
    /// </summary>
    private static Dictionary<int, GroupStat> ComputeGroupStandings(IReadOnlyList<DataProviders.Models.TournamentMatchModel> matches, IReadOnlyList<int> seatOrder)
    {
        // Only seated participants get stats. A game with an empty side, or with a side outside
        // the seat list, is skipped entirely.
        var stats = seatOrder.ToDictionary(id => id, _ => new GroupStat());

        foreach (var match in matches)
        {
            if (match.Participant1Id is not int p1 || match.Participant2Id is not int p2 || !stats.TryGetValue(p1, out var s1) || !stats.TryGetValue(p2, out var s2))
            {
                continue;
            }

            int winner, loser;
            // A walkover gives one win and one loss but adds no sets.
            if (match.Status == TournamentMatchStatus.Walkover && match.WalkoverWinnerId is int wo)
            {
                winner = wo;
                loser = wo == p1 ? p2 : p1;
            }
            else if (match.Status == TournamentMatchStatus.Completed && match.Score1.HasValue && match.Score2.HasValue)
            {
                var a = (int)match.Score1.Value;
                var b = (int)match.Score2.Value;

                // Sets are added before the tie check, so a drawn score such as 2-2 still counts
                // its sets but awards no win or loss.
                s1.SetsWon += a;
                s1.SetsLost += b;
                s2.SetsWon += b;
                s2.SetsLost += a;

                if (a == b)
                {
                    continue;
                }

                if (a > b)
                {
                    winner = p1;
                    loser = p2;
                }
                else
                {
                    winner = p2;
                    loser = p1;
                }
            }
            else
            {
                continue;
            }

            // For example, 3 wins and 1 loss give 3×2 + 1 = 7 points. A player who won 3-1 and
            // lost 1-3 has 4 sets won and 4 lost, a difference of 0.
            stats[winner].Wins++;
            stats[loser].Losses++;
        }

        // Seat position is the tie-break before id, so fully tied players keep their rating order.
        // Ranks are distinct and run from 1 to the number of seats.
        var seatIndex = seatOrder.Select((id, i) => (id, i)).ToDictionary(t => t.id, t => t.i);
        var rank = 1;
        foreach (var kv in stats.OrderByDescending(kv => kv.Value.Points)
            .ThenByDescending(kv => kv.Value.SetsWon - kv.Value.SetsLost)
            .ThenByDescending(kv => kv.Value.SetsWon)
            .ThenBy(kv => seatIndex[kv.Key])
            .ThenBy(kv => kv.Key))
        {
            kv.Value.Rank = rank++;
        }

        return stats;
    }

    /// <summary>
    /// Writes the rebuilt bracket: all its nodes, then each sub-tree with its winner place, losing
    /// level and laps of node numbers.
    /// </summary>
    private static void WriteBracketStage(XmlWriter w, FinalBracket fb, Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        w.WriteStartElement($"Stage{fb.StageIndex}");
        Val(w, "classIdentifier", "BracketStage");
        Val(w, "schema", Braced(fb.SchemaGuid));
        w.WriteStartElement("Bracket");
        w.WriteStartElement("Nodes");
        foreach (var node in fb.Bracket.Nodes)
        {
            WriteBracketNode(w, node, infoByParticipant);
        }
        w.WriteEndElement();
        w.WriteStartElement("SubTrees");
        foreach (var sub in fb.Bracket.SubTrees)
        {
            w.WriteStartElement("SubTree");
            w.WriteAttributeString("WinnerPlace", sub.WinnerPlace.ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("LoosingLevel", sub.LoosingLevel.ToString(CultureInfo.InvariantCulture));
            foreach (var lap in sub.Laps)
            {
                w.WriteStartElement("Lap");
                foreach (var n in lap)
                {
                    w.WriteStartElement("Node");
                    w.WriteAttributeString("Number", n.ToString(CultureInfo.InvariantCulture));
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
        w.WriteEndElement();
        w.WriteEndElement();
        w.WriteEndElement();
    }

    private static void WriteBracketNode(XmlWriter w, RttfBracketBuilder.BracketNode node, Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        w.WriteStartElement("Node");
        w.WriteAttributeString("Number", node.Number.ToString(CultureInfo.InvariantCulture));
        w.WriteAttributeString("Type", node.Type.ToString(CultureInfo.InvariantCulture));
        // Optional attributes are written only when the node has a value, so missing seeds, places
        // and links are left out rather than written empty.
        if (node.Seeding1 is int s1)
        {
            w.WriteAttributeString("Seeding1", s1.ToString(CultureInfo.InvariantCulture));
        }
        if (node.Seeding2 is int s2)
        {
            w.WriteAttributeString("Seeding2", s2.ToString(CultureInfo.InvariantCulture));
        }
        if (node.WinnerPlace is int wp)
        {
            w.WriteAttributeString("WinnerPlace", wp.ToString(CultureInfo.InvariantCulture));
        }
        if (node.LooserPlace is int lp)
        {
            w.WriteAttributeString("LooserPlace", lp.ToString(CultureInfo.InvariantCulture));
        }
        // Players are written as attributes, and an empty or unknown side becomes Empty.
        WritePlayerRef(w, "Player1", node.Participant1Id, infoByParticipant);
        WritePlayerRef(w, "Player2", node.Participant2Id, infoByParticipant);
        if (node.SrcNode1 is int sn1)
        {
            w.WriteAttributeString("SrcNode1", sn1.ToString(CultureInfo.InvariantCulture));
        }
        if (node.SrcNode2 is int sn2)
        {
            w.WriteAttributeString("SrcNode2", sn2.ToString(CultureInfo.InvariantCulture));
        }
        if (node.WinnerDestNode is int wd)
        {
            w.WriteAttributeString("WinnerDestNode", wd.ToString(CultureInfo.InvariantCulture));
        }
        if (node.LooserDestNode is int ld)
        {
            w.WriteAttributeString("LooserDestNode", ld.ToString(CultureInfo.InvariantCulture));
        }
        w.WriteStartElement("Result");
        Val(w, "Player1Result", node.Result1);
        Val(w, "Player2Result", node.Result2);
        Val(w, "Player1OutOfContest", "0");
        Val(w, "Player2OutOfContest", "0");
        w.WriteEndElement();
        w.WriteEndElement();
    }

    // ---------------------------------------------------------------- bracket from recorded games

    /// <summary>
    ///     Builds the bracket builder's inputs from a final's recorded games: the entry pairs (first-round games of the
    ///     entry bracket that no other game feeds; the upper bracket for the first final, the lower one otherwise) and a
    ///     resolver returning the recorded outcome of any pair (a 1-0 walkover for a walkover).
    /// </summary>
    private static (List<(int? A, int? B)> Inputs, Func<int, int, RttfBracketBuilder.MatchOutcome?> Resolve)
        BuildBracketInputs(IReadOnlyCollection<DataProviders.Models.TournamentMatchModel> finalMatches, bool isFinalZero)
    {
        // Games with id 0 are left out of the id lookup, so a foreign key can only resolve to a
        // game with a real id.
        var byId = finalMatches.Where(m => m.Id != 0).ToDictionary(m => m.Id);

        var fedInto = new HashSet<DataProviders.Models.TournamentMatchModel>();
        // A link is followed through its navigation property when that is loaded, and otherwise
        // through its id. Either way the target is marked as fed by another game.
        void Feed(DataProviders.Models.TournamentMatchModel? nav, int? fk)
        {
            if (nav is not null)
            {
                fedInto.Add(nav);
                return;
            }
            if (fk is int id && byId.TryGetValue(id, out var target))
            {
                fedInto.Add(target);
            }
        }

        foreach (var m in finalMatches)
        {
            Feed(m.NextMatch, m.NextMatchId);
            Feed(m.LoserNextMatch, m.LoserNextMatchId);
        }

        var entryBracket = isFinalZero ? BracketKind.Upper : BracketKind.Lower;
        // Entries are the first-round games of the entry bracket that no other game feeds, in id
        // order. Each is taken as its pair of participant ids, and either side may be empty.
        var entries = finalMatches
            .Where(m => m.Bracket == entryBracket && m.Round.GetValueOrDefault() == 1 && !fedInto.Contains(m))
            .OrderBy(m => m.Id)
            .Select(m => (m.Participant1Id, m.Participant2Id))
            .ToList();

        var byPair = new Dictionary<(int, int), RttfBracketBuilder.MatchOutcome>();
        // Games are visited by bracket, round and id, so when a pair met more than once, the
        // earliest such game supplies the outcome.
        foreach (var m in finalMatches.OrderBy(m => (byte)m.Bracket).ThenBy(m => m.Round ?? int.MaxValue).ThenBy(m => m.Id))
        {
            if (m.Participant1Id is not int p1 || m.Participant2Id is not int p2)
            {
                continue;
            }
            RttfBracketBuilder.MatchOutcome? outcome = null;
            if (m.Status == TournamentMatchStatus.Walkover && m.WalkoverWinnerId is int wo)
            {
                // A walkover becomes a 1-0 outcome for the recorded winner, flagged as a walkover.
                outcome = new RttfBracketBuilder.MatchOutcome(wo == p1 ? 1 : 0, wo == p1 ? 0 : 1, true);
            }
            else if (m.Status == TournamentMatchStatus.Completed && m.Score1.HasValue && m.Score2.HasValue)
            {
                outcome = new RttfBracketBuilder.MatchOutcome((int)m.Score1.Value, (int)m.Score2.Value, false);
            }
            if (outcome is { } o)
            {
                var key = Key(p1, p2);
                if (!byPair.ContainsKey(key))
                {
                    // Outcomes are stored from the side of the lower participant id. For example,
                    // participant 7 beating participant 3 by 3-1 is stored under key (3, 7) as
                    // 1-3.
                    byPair[key] = p1 <= p2 ? o : new RttfBracketBuilder.MatchOutcome(o.SetsB, o.SetsA, o.IsWalkover);
                }
            }
        }

        // Resolve flips the stored outcome back to the caller's order: Resolve(7, 3) gives 3-1 and
        // Resolve(3, 7) gives 1-3. A pair that never met gives null.
        RttfBracketBuilder.MatchOutcome? Resolve(int x, int y) =>
            byPair.TryGetValue(Key(x, y), out var o) ? x <= y ? o : new RttfBracketBuilder.MatchOutcome(o.SetsB, o.SetsA, o.IsWalkover) : null;

        return (entries, Resolve);
    }

    /// <summary>
    /// Orders a pair so that (a, b) and (b, a) produce the same key.
    /// </summary>
    private static (int, int) Key(int a, int b) => a <= b ? (a, b) : (b, a);

    /// <summary>
    ///     Seats the placed participants on the bracket's place-deciding nodes: each node gets the participants of its
    ///     winner and loser places, with the score of the game between them when one was recorded, else W/L.
    /// </summary>
    private static void SeatPlaceTerminals(
        RttfBracketBuilder.BracketResult bracket,
        IReadOnlyCollection<DataProviders.Models.TournamentMatchModel> finalMatches,
        TournamentModel tournament,
        int baseOffset,
        Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        // Places are relative to this final, so place 1 is the final's best place. With no placed
        // participants, the bracket is left as the builder made it.
        var placeToParticipant = BuildPlaceMap(finalMatches, baseOffset);
        if (placeToParticipant.Count == 0)
        {
            return;
        }

        // This reverse map from participant to place is used to find games between players on
        // adjacent places.
        var placeOf = placeToParticipant.ToDictionary(kv => kv.Value, kv => kv.Key);
        var groupGameByLowPlace = new Dictionary<int, DataProviders.Models.TournamentMatchModel>();
        // Scans all tournament games, not only this final's, for a completed game whose winner
        // sits exactly one place above its loser. The first such game per winner place, in match
        // order, is kept.
        foreach (var gm in tournament.Matches)
        {
            if (gm.Status != TournamentMatchStatus.Completed || gm.Score1 is null || gm.Score2 is null)
            {
                continue;
            }

            var winnerId = MatchWinner(gm);
            var loserId = MatchLoser(gm);
            if (winnerId is null || loserId is null || !placeOf.TryGetValue(winnerId.Value, out var wPlace) || !placeOf.TryGetValue(loserId.Value, out var lPlace))
            {
                continue;
            }

            if (lPlace == wPlace + 1)
            {
                groupGameByLowPlace.TryAdd(wPlace, gm);
            }
        }

        foreach (var node in bracket.Nodes)
        {
            // Only place-deciding Final nodes with both a winner place and a loser place are
            // seated.
            if (node.Type != TemplateNodeTypes.Final)
            {
                continue;
            }

            if (node.WinnerPlace is not int winPlace || node.LooserPlace is not int losPlace)
            {
                continue;
            }

            int? p1 = placeToParticipant.TryGetValue(winPlace, out var winnerAtPlace) ? winnerAtPlace : null;
            int? p2 = placeToParticipant.TryGetValue(losPlace, out var loserAtPlace) ? loserAtPlace : null;
            if (p1 is null && p2 is null)
            {
                continue;
            }
            // The winner place's participant is seated first and the loser place's second, so
            // within this method Result1 belongs to the better place.
            node.Participant1Id = p1;
            node.Participant2Id = p2;
            // When only one side is known, that side is shown as the winner.
            if (p1 is null || p2 is null)
            {
                node.Result1 = p1 is not null ? "W" : "L";
                node.Result2 = p1 is not null ? "L" : "W";
                continue;
            }

            if (groupGameByLowPlace.TryGetValue(winPlace, out var game) && game.Status == TournamentMatchStatus.Completed && game.Score1 is not null && game.Score2 is not null)
            {
                var w = (int)game.Score1.Value;
                var l = (int)game.Score2.Value;
                // Scores are written larger first to match the winner-first seating, so a recorded
                // 1-3 shows as 3 and 1.
                var q1 = Math.Max(w, l);
                var q2 = Math.Min(w, l);
                node.Result1 = q1.ToString(CultureInfo.InvariantCulture);
                node.Result2 = q2.ToString(CultureInfo.InvariantCulture);
                node.IsWalkover = false;
            }
            else
            {
                node.Result1 = "W";
                node.Result2 = "L";
            }
        }

        // Feeder games are seated only after all place-deciding nodes hold their participants,
        // because the feeder step reads those participants.
        SeatTerminalFeeders(bracket, tournament, placeToParticipant);
    }

    /// <summary>
    ///     For each place-deciding node whose deciding game has feeder games, seats on the node's source nodes the
    ///     completed feeder game each finalist won.
    /// </summary>
    private static void SeatTerminalFeeders(RttfBracketBuilder.BracketResult bracket, TournamentModel tournament, Dictionary<int, int> placeToParticipant)
    {
        var byNumber = bracket.Nodes.ToDictionary(n => n.Number);
        var feedersOf = new Dictionary<DataProviders.Models.TournamentMatchModel, List<DataProviders.Models.TournamentMatchModel>>();
        // Indexes every game under the games it feeds, by both winner and loser link, listing a
        // feeder once when both links point at the same game. Only loaded navigation properties
        // are followed here.
        foreach (var feeder in tournament.Matches)
        {
            void Add(DataProviders.Models.TournamentMatchModel? decider)
            {
                if (decider is null)
                {
                    return;
                }
                if (!feedersOf.TryGetValue(decider, out var list))
                {
                    feedersOf[decider] = list = [];
                }
                list.Add(feeder);
            }

            Add(feeder.NextMatch);
            if (feeder.LoserNextMatch is not null && !ReferenceEquals(feeder.LoserNextMatch, feeder.NextMatch))
            {
                Add(feeder.LoserNextMatch);
            }
        }

        var placeOf = placeToParticipant.ToDictionary(kv => kv.Value, kv => kv.Key);
        var gameBySide = new Dictionary<int, DataProviders.Models.TournamentMatchModel>();
        // This repeats the adjacent-place search from SeatPlaceTerminals, but a walkover also
        // qualifies here, since only a known winner and loser are needed.
        foreach (var m in tournament.Matches)
        {
            var w = MatchWinner(m);
            var l = MatchLoser(m);
            if (w is null || l is null || !placeOf.TryGetValue(w.Value, out var wPlace) || !placeOf.TryGetValue(l.Value, out var lPlace) || lPlace != wPlace + 1)
            {
                continue;
            }
            gameBySide.TryAdd(wPlace, m);
        }

        foreach (var node in bracket.Nodes)
        {
            if (node.Type != TemplateNodeTypes.Final || node.WinnerPlace is not int winPlace)
            {
                continue;
            }

            var decider = gameBySide.GetValueOrDefault(winPlace);
            if (decider is null || !feedersOf.TryGetValue(decider, out var feeders) || feeders.Count == 0)
            {
                continue;
            }

            // Each source node is paired with the finalist arriving from it, and the feeder game
            // that finalist won is seated on that source node.
            foreach (var src in new[] { node.SrcNode1, node.SrcNode2 })
            {
                if (src is not int srcNum || !byNumber.TryGetValue(srcNum, out var intermediate))
                {
                    continue;
                }

                var finalist = ResolveTerminalSideFinalist(node, srcNum);
                if (finalist is null)
                {
                    continue;
                }

                // The result is null when the finalist won no feeder game, and that side is then
                // skipped.
                var game = feeders.SingleOrDefault(g => MatchWinner(g) == finalist);
                if (game is null || game.Participant1Id is not int gp1 || game.Participant2Id is not int gp2)
                {
                    continue;
                }
                if (game.Status != TournamentMatchStatus.Completed || game.Score1 is null || game.Score2 is null)
                {
                    continue;
                }
                SeatGameOnNode(intermediate, game, gp1, gp2);
                // Removing the seated game stops the other source node from picking it again.
                feeders.Remove(game);
            }
        }
    }

    /// <summary>Which of a node's two participants comes from source node <paramref name="srcNum" />: the first for SrcNode1, the second for SrcNode2.</summary>
    private static int? ResolveTerminalSideFinalist(RttfBracketBuilder.BracketNode terminal, int srcNum)
    {
        if (terminal.SrcNode1 == srcNum)
        {
            return terminal.Participant1Id;
        }
        if (terminal.SrcNode2 == srcNum)
        {
            return terminal.Participant2Id;
        }
        // A source number that matches neither link gives null, and the caller skips it.
        return null;
    }

    /// <summary>Seats a game's two entrants on a node, in winner/loser order, with the game's set score.</summary>
    private static void SeatGameOnNode(RttfBracketBuilder.BracketNode node, DataProviders.Models.TournamentMatchModel game, int p1, int p2)
    {
        var hi = (int)game.Score1!.Value;
        var lo = (int)game.Score2!.Value;
        // A tied score seats Participant1 as the winner, the same rule MatchWinner uses. For
        // example, a 1-3 game seats p2 first with results 3 and 1.
        var firstIsWinner = hi >= lo;
        node.Participant1Id = firstIsWinner ? p1 : p2;
        node.Participant2Id = firstIsWinner ? p2 : p1;
        node.Result1 = Math.Max(hi, lo).ToString(CultureInfo.InvariantCulture);
        node.Result2 = Math.Min(hi, lo).ToString(CultureInfo.InvariantCulture);
        node.IsWalkover = false;
    }

    /// <summary>Maps each final place (relative to the final's base offset) to its participant from the place-awarding games.</summary>
    private static Dictionary<int, int> BuildPlaceMap(IReadOnlyCollection<DataProviders.Models.TournamentMatchModel> finalMatches, int baseOffset)
    {
        var placeToParticipant = new Dictionary<int, int>();
        void Assign(int place, int? participantId)
        {
            if (participantId is not int id)
            {
                return;
            }
            // The first game to claim a place keeps it.
            placeToParticipant.TryAdd(place, id);
        }
        foreach (var m in finalMatches)
        {
            var winner = MatchWinner(m);
            var loser = MatchLoser(m);
            // A Final-bracket game decides places 1 and 2 of the final directly, without using the
            // base offset.
            if (m.Bracket == BracketKind.Final)
            {
                Assign(1, winner);
                Assign(2, loser);
            }
            else if (m.PlaceAwarded is byte pa && m.NextMatchId is null)
            {
                // Absolute places become final-relative here: with baseOffset 9, a game awarding
                // place 11 puts its winner on place 3 and its loser on place 4. Only the
                // NextMatchId foreign key is checked to recognise a terminal game.
                var place = pa - baseOffset + 1;
                Assign(place, winner);
                Assign(place + 1, loser);
            }
        }
        return placeToParticipant;
    }

    private static int? MatchWinner(DataProviders.Models.TournamentMatchModel m)
    {
        // A walkover's winner is its recorded winner. A completed game's winner is the side with
        // more sets, Participant1 on a tie, and any other game has no winner.
        if (m.Status == TournamentMatchStatus.Walkover && m.WalkoverWinnerId is int winner)
        {
            return winner;
        }
        if (m.Status == TournamentMatchStatus.Completed && m.Score1 is not null && m.Score2 is not null && m.Participant1Id is int p1 && m.Participant2Id is int p2)
        {
            return m.Score1 >= m.Score2 ? p1 : p2;
        }
        return null;
    }

    private static int? MatchLoser(DataProviders.Models.TournamentMatchModel m)
    {
        if (m.Status == TournamentMatchStatus.Walkover && m.WalkoverWinnerId is int winner)
        {
            // This mirrors MatchWinner. For a walkover the loser is whichever side is not the
            // winner, which may be null if that side is empty.
            return m.Participant1Id == winner ? m.Participant2Id : m.Participant1Id;
        }
        if (m.Status == TournamentMatchStatus.Completed && m.Score1 is not null && m.Score2 is not null && m.Participant1Id is int p1 && m.Participant2Id is int p2)
        {
            return m.Score1 >= m.Score2 ? p2 : p1;
        }
        return null;
    }

    private static void WriteFinalStage(XmlWriter w, TournamentModel tournament, IReadOnlyList<FinalStageInfo> finalStages, Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        // This stage is numbered right after the last final stage, so two written finals give
        // Stage4.
        var stageIdx = 2 + finalStages.Count;
        w.WriteStartElement("Stage" + stageIdx);
        Val(w, "classIdentifier", "FinalStage");
        Val(w, "schema", "{00000000-0000-0000-0000-000000000000}");
        w.WriteStartElement("FinishedGames");

        // Group games come first, completed ones only, ordered by group number and then round.
        // Group walkovers are not listed here.
        foreach (var m in tournament.Matches
            .Where(m => GroupRoundCoding.IsGroupRound(m.Round))
            .Where(m => m.Status == TournamentMatchStatus.Completed && m.Score1 is not null && m.Score2 is not null)
            .OrderBy(m => GroupRoundCoding.GroupOf(m.Round!.Value))
            .ThenBy(m => GroupRoundCoding.RoundWithinGroupOf(m.Round!.Value))
            .ThenBy(m => m.Id))
        {
            // Group games carry stage index 1 and no node number.
            WriteFinishedGame(w, "TGame", 1, null,
                PlayerRefValue(m.Participant1Id, infoByParticipant), PlayerRefValue(m.Participant2Id, infoByParticipant), FormatSets(m.Score1!.Value), FormatSets(m.Score2!.Value));
        }

        // The finals' games: bracket games carry the number of the node holding their pair, round-robin final games
        // are plain games; a game belonging to no final is written under stage 2.
        var realNodeByPair = new Dictionary<int, Dictionary<(int, int), RttfBracketBuilder.BracketNode>>();
        // Maps each final's games to that final's stage index. A game belonging to no final keeps
        // the default of 2 below.
        var placementByGame = new Dictionary<DataProviders.Models.TournamentMatchModel, int>();
        var rrStageIndex = new HashSet<int>();
        foreach (var final in finalStages)
        {
            if (final is FinalBracket fb)
            {
                var byPair = new Dictionary<(int, int), RttfBracketBuilder.BracketNode>();
                foreach (var node in fb.Bracket.Nodes)
                {
                    if (node.Participant1Id is not int a || node.Participant2Id is not int b)
                    {
                        continue;
                    }
                    // Only nodes with a result; the first such node per pair wins.
                    if (!node.IsWalkover && node.Result1 == "0" && node.Result2 == "0")
                    {
                        continue;
                    }
                    byPair.TryAdd(Key(a, b), node);
                }
                realNodeByPair[fb.StageIndex] = byPair;
                foreach (var m in fb.Matches)
                {
                    placementByGame[m] = fb.StageIndex;
                }
            }
            else if (final is FinalGroup fg)
            {
                rrStageIndex.Add(fg.StageIndex);
                foreach (var m in fg.RrMatches)
                {
                    placementByGame[m] = fg.StageIndex;
                }
            }
        }
        // Non-group games that ended, walkovers included, ordered by bracket, round and id.
        foreach (var m in tournament.Matches
            .Where(m => !GroupRoundCoding.IsGroupRound(m.Round))
            .Where(m => m.Participant1Id is not null && m.Participant2Id is not null)
            .Where(m => m.Status == TournamentMatchStatus.Completed && m.Score1 is not null && m.Score2 is not null
                        || m.Status == TournamentMatchStatus.Walkover && m.WalkoverWinnerId is not null)
            .OrderBy(m => m.Bracket)
            .ThenBy(m => m.Round ?? int.MaxValue)
            .ThenBy(m => m.Id))
        {
            var p1 = m.Participant1Id!.Value;
            var p2 = m.Participant2Id!.Value;
            var (res1, res2) = SecondStageResult(m, p1, p2);
            var placement = placementByGame.GetValueOrDefault(m, 2);
            var isRr = rrStageIndex.Contains(placement);
            // A bracket game's node is the first node with a result that holds the same unordered
            // pair in its final's bracket. If none is found, no NodeNumber element is written.
            int? nodeNumber = isRr ? null : realNodeByPair.GetValueOrDefault(placement)?.GetValueOrDefault(Key(p1, p2))?.Number;
            // Round-robin final games are written as TGame, and all other games as TBracketGame.
            WriteFinishedGame(w, isRr ? "TGame" : "TBracketGame", placement, nodeNumber,
                PlayerRefValue(p1, infoByParticipant), PlayerRefValue(p2, infoByParticipant), res1, res2);
        }

        w.WriteEndElement();

        w.WriteEndElement();
    }

    /// <summary>A finished game's set score, or <c>W</c>/<c>L</c> for a walkover, oriented to the first participant.</summary>
    private static (string, string) SecondStageResult(DataProviders.Models.TournamentMatchModel m, int p1, int p2)
    {
        // Every caller passes only completed games with both scores or walkovers with a winner,
        // and the null-forgiving reads below rely on that.
        if (m.Status == TournamentMatchStatus.Walkover && m.WalkoverWinnerId is int woWinner)
        {
            return woWinner == p1 ? ("W", "L") : ("L", "W");
        }
        return (FormatSets(m.Score1!.Value), FormatSets(m.Score2!.Value));
    }

    /// <summary>Writes a finished game with its stage index and, for bracket games, the node number when known.</summary>
    private static void WriteFinishedGame(XmlWriter w, string gameClass, int stageIndex, int? nodeNumber, string player1, string player2, string result1, string result2)
    {
        // A finished game is written with IsFinished and IsTableReleased true and zero table and
        // times. NodeNumber follows the result only when it is known.
        w.WriteStartElement("Game");
        Val(w, "GameClassType", gameClass);
        Val(w, "Player1", player1);
        Val(w, "Player2", player2);
        Val(w, "IsFinished", "true");
        Val(w, "TableNumber", "0");
        Val(w, "StageIndex", stageIndex.ToString(CultureInfo.InvariantCulture));
        Val(w, "IsTableReleased", "true");
        Val(w, "StartTime", "0");
        Val(w, "EndTime", "0");
        w.WriteStartElement("result");
        Val(w, "Player1Result", result1);
        Val(w, "Player2Result", result2);
        Val(w, "Player1OutOfContest", "0");
        Val(w, "Player2OutOfContest", "0");
        w.WriteEndElement();
        if (nodeNumber is int n)
        {
            Val(w, "NodeNumber", n.ToString(CultureInfo.InvariantCulture));
        }
        w.WriteEndElement();
    }

    private static void WriteGame(XmlWriter w, string tag, DataProviders.Models.TournamentMatchModel m, Dictionary<int, RttfPlayerInfo> infoByParticipant, int? stageIndex)
    {
        // Group games are written whether played or not; only completed and walkover games count
        // as finished.
        var finished = m.Status is TournamentMatchStatus.Completed or TournamentMatchStatus.Walkover;
        // Results come from the scores whenever both are present, whatever the status, and are 0-0
        // otherwise.
        var (r1, r2) = GameResult(m);

        w.WriteStartElement(tag);
        Val(w, "GameClassType", "TGame");
        Val(w, "Player1", PlayerRefValue(m.Participant1Id, infoByParticipant));
        Val(w, "Player2", PlayerRefValue(m.Participant2Id, infoByParticipant));
        Val(w, "IsFinished", finished ? "true" : "false");
        Val(w, "TableNumber", "0");
        // Without a stage index the StageIndex element is left out, and an out-of-contest flag is
        // added to the result instead.
        if (stageIndex is int si)
        {
            Val(w, "StageIndex", si.ToString(CultureInfo.InvariantCulture));
        }
        Val(w, "IsTableReleased", "false");
        Val(w, "StartTime", "0");
        Val(w, "EndTime", "0");
        w.WriteStartElement("result");
        Val(w, "Player1Result", r1);
        Val(w, "Player2Result", r2);
        if (stageIndex is null)
        {
            Val(w, "Player1OutOfContest", "0");
        }
        w.WriteEndElement();
        w.WriteEndElement();
    }

    private static (string R1, string R2) GameResult(DataProviders.Models.TournamentMatchModel m)
    {
        if (m.Status == TournamentMatchStatus.Walkover && m.WalkoverWinnerId is int winner)
        {
            // A walkover winner that does not match Participant1, including when the first side is
            // empty, is reported as L for player 1.
            return winner == m.Participant1Id ? ("W", "L") : ("L", "W");
        }
        if (m.Score1 is not null && m.Score2 is not null)
        {
            return (FormatSets(m.Score1.Value), FormatSets(m.Score2.Value));
        }
        return ("0", "0");
    }

    private static void WritePlayerRef(XmlWriter w, string attr, int? participantId, Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        w.WriteAttributeString(attr, PlayerRefValue(participantId, infoByParticipant));
    }

    /// <summary><c>Empty</c> for an empty slot or an unknown participant, else the player's braced guid.</summary>
    private static string PlayerRefValue(int? participantId, Dictionary<int, RttfPlayerInfo> infoByParticipant)
    {
        return participantId is int id && infoByParticipant.TryGetValue(id, out var info) ? Braced(info.Guid) : "Empty";
    }

    /// <summary>
    /// Casting the decimal to int truncates toward zero, so 3.0 gives 3 and 2.7 gives 2.
    /// </summary>
    private static string FormatSets(decimal score) => ((int)score).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// GUIDs are written in upper-case hyphenated form inside braces, the same form every player
    /// and schema reference uses.
    /// </summary>
    private static string Braced(Guid g) => "{" + g.ToString().ToUpperInvariant() + "}";

    private static void Val(XmlWriter w, string name, string value)
    {
        w.WriteStartElement(name);
        // Every value is cleaned first, and WriteFullEndElement writes an explicit end tag even
        // when the value is empty.
        w.WriteString(Clean(value));
        w.WriteFullEndElement();
    }

    /// <summary>Removes characters XML 1.0 forbids: control characters other than tab, line feed and carriage return, and U+FFFE/U+FFFF.</summary>
    private static string? Clean(string? value)
    {
        // A string with nothing to remove is returned as it is, so the common case copies nothing.
        if (string.IsNullOrEmpty(value) || !value.Any(IsIllegalXml))
        {
            return value;
        }
        return new string(value.Where(c => !IsIllegalXml(c)).ToArray());
    }

    /// <summary>
    /// The &amp;&amp; binds tighter than the ||, so the test reads as a control character other
    /// than tab, LF or CR, or else U+FFFE or U+FFFF.
    /// </summary>
    private static bool IsIllegalXml(char c) => c < 0x20 && c is not '\t' and not '\n' and not '\r' || c is '\uFFFE' or '\uFFFF';

    /// <summary>A final's stage: its index among the finals, its stage index, its schema GUID and its games.</summary>
    private abstract record FinalStageInfo(
        int Index,
        int StageIndex,
        Guid SchemaGuid,
        IReadOnlyList<DataProviders.Models.TournamentMatchModel> Matches);

    /// <summary>A bracket final placed at its <c>BaseOffset</c> with <c>Size</c> places.</summary>
    private sealed record FinalBracket(
        int Index,
        int StageIndex,
        int BaseOffset,
        int Size,
        PlacementMode Placement,
        Guid SchemaGuid,
        RttfBracketBuilder.BracketResult Bracket,
        IReadOnlyList<DataProviders.Models.TournamentMatchModel> Matches) : FinalStageInfo(Index, StageIndex, SchemaGuid, Matches);

    /// <summary>A round-robin final: its seated field, its own games and the group games it carries over.</summary>
    private sealed record FinalGroup(
        int Index,
        int StageIndex,
        Guid SchemaGuid,
        IReadOnlyList<int> Field,
        IReadOnlyList<DataProviders.Models.TournamentMatchModel> RrMatches,
        IReadOnlyList<DataProviders.Models.TournamentMatchModel> CarriedGroupMatches) : FinalStageInfo(Index, StageIndex, SchemaGuid, RrMatches);

    /// <summary>
    /// A mutable tally for one participant, filled in by ComputeGroupStandings. Rank is set only
    /// after all games have been counted.
    /// </summary>
    private sealed class GroupStat
    {
        public int Wins, Losses;
        public int SetsWon, SetsLost;
        public int Rank;

        /// <summary>
        /// A win scores two points and a loss one, so a game played and lost still scores; a game
        /// with no result adds nothing.
        /// </summary>
        public int Points => Wins * 2 + Losses;
    }
}
