/*
 * Tallies ladder results between pairs of participants from recorded game records. ByPair groups
 * records under an order-independent pair key, and Score sums the sets of one pair's records whose
 * status counts, seen from a chosen participant's side. Sets and RatedDeltas both swap the
 * recorder's and the opponent's values according to whose side is asked for. LadderRegistration
 * carries a registration outcome: its status, a participant or a waitlist entry, a position and a
 * paired participant.
 */
using System.Collections.Generic;
using System.Linq;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Tournaments;

public static class LadderPairing
{
    public const int MaxSets = 99;

    //store participants in ascending order, so the pair lookup needs no ordering duplicates
    public static (int, int) Key(int participant1Id, int participant2Id) =>
            participant1Id < participant2Id ? (participant1Id, participant2Id) : (participant2Id, participant1Id);

    public static (int, int) Key(TournamentLadderGameModel record) =>
            Key(record.RecordedByParticipantId, record.OpponentParticipantId);

    /// <summary>
    /// Only Confirmed and AutoConfirmed records add to scores, so Pending and other statuses are
    /// left out.
    /// </summary>
    public static bool Counts(LadderGameStatus status) =>
            status == LadderGameStatus.Confirmed || status == LadderGameStatus.AutoConfirmed;

    public static (int Participant1, int Participant2) Sets(
            TournamentLadderGameModel record, int participant1Id)
    {
        (int onesSets, int twosSets) = record.RecordedByParticipantId == participant1Id
                ? (record.SetsRecorder, record.SetsOpponent)
                : (record.SetsOpponent, record.SetsRecorder);

        return (onesSets, twosSets);
    }

    public static (int Participant1, int Participant2) Score(
            int participant1Id, IEnumerable<TournamentLadderGameModel> pairRecords)
    {
        int participant1 = 0;
        int participant2 = 0;

        // Records with a non-counting status are skipped, so an empty or all-pending pair scores
        // (0, 0).
        foreach (TournamentLadderGameModel record in pairRecords.Where(r => Counts(r.Status)))
        {
            (int onesSets, int twosSets) = Sets(record, participant1Id);
            participant1 += onesSets;
            participant2 += twosSets;
        }

        return (participant1, participant2);
    }

    /// <summary>
    /// True for counting or pending records that have no linked game yet.
    /// </summary>
    public static bool AwaitsRegistration(TournamentLadderGameModel record) =>
            !record.GameId.HasValue && (Counts(record.Status) || record.Status == LadderGameStatus.Pending);

    //deltas are returned from the recorder's side first
    public static (int Hand1, int Hand2)? RatedDeltas(TournamentLadderGameModel record)
    {
        GameModel? game = record.Game;
        if (game == null || !game.IsValuable)
        {
            // Null means there are no rated deltas for this record.
            return null;
        }

        // When the recorder is not the game's first hand, the deltas are swapped.
        return game.PlayerHand1.PlayerId == record.RecordedBy.PlayerId
                ? (game.RatingDelta1, game.RatingDelta2)
                : (game.RatingDelta2, game.RatingDelta1);
    }

    public static ILookup<(int, int), TournamentLadderGameModel> ByPair(
            IEnumerable<TournamentLadderGameModel> records) => records.ToLookup(Key);
}

public sealed record LadderRegistration(
        LadderRegistrationStatus Status,
        TournamentParticipantModel? Participant,
        TournamentWaitlistEntryModel? WaitlistEntry,
        int Position,
        TournamentParticipantModel? PairedWith);
