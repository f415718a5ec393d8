/*
 * Declares immutable positional records that carry ladder results: seatings, per-opponent set
 * counts, games waiting for a confirming player, settlement outcomes, and tournaments due to start
 * or overdue. They only hold values; their equality is record equality, which compares list
 * members by reference.
 */
using System.Collections.Generic;
using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Abstractions;

public sealed record LadderRebalance(
    IReadOnlyList<TournamentParticipantModel> Seated,
    TournamentParticipantModel MovedToWaitlist);

public sealed record LadderStartSeating(
    IReadOnlyList<TournamentParticipantModel> Seated,
    IReadOnlyList<int> DroppedPlayerIds);

public sealed record LadderEntry(
    int OpponentParticipantId,
    int SetsMine,
    int SetsOpponent);

public sealed record LadderWaitingGame(
    int GameId,
    int ConfirmerPlayerId,
    System.DateTime SubmitDate);

public sealed record LadderSettlement(
    IReadOnlyList<int> RatedGameIds,
    IReadOnlyList<LadderWaitingGame> Waiting)
{
    /// <summary>
    /// A shared empty result with no rated and no waiting games; both lists are empty arrays rather
    /// than null, so callers can enumerate it directly.
    /// </summary>
    public static readonly LadderSettlement None = new(System.Array.Empty<int>(), System.Array.Empty<LadderWaitingGame>());
}

public sealed record LadderDueToStart(
    int TournamentId,
    byte? MinParticipants,
    int ActiveCount,
    bool AnyUnconfirmed,
    bool Alerted);

public sealed record OverdueLadder(
    int TournamentId,
    System.DateTime StartDate,
    byte? LadderAutoConfirmDays);
