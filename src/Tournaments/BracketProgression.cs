using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Tournaments;

public class BracketProgression
{
    private readonly ILogger<BracketProgression> logger;
    private readonly ITournamentRepository tournamentRepository;

    public BracketProgression(ILogger<BracketProgression> _logger, ITournamentRepository _tournamentRepository)
    {
        this.logger = _logger;
        this.tournamentRepository = _tournamentRepository;
    }

    /// <summary>
    /// Does nothing when the match feeds no next match or has no winner yet, so calling it on an
    /// undecided or terminal match is harmless.
    /// </summary>
    public async Task AdvanceWinnerAsync(TournamentMatchModel match, CancellationToken ct)
    {
        if (!match.NextMatchId.HasValue || !match.NextMatchSlot.HasValue)
        {
            return;
        }

        var winnerId = ResolveWinnerParticipantId(match);
        if (!winnerId.HasValue)
        {
            return;
        }

        await FillSlotAndResolveAsync(match.NextMatchId.Value, match.NextMatchSlot.Value, winnerId.Value, ct);
    }

    /// <summary>
    /// Mirror of AdvanceWinnerAsync for the loser route; a match without both participants never
    /// sends a loser on.
    /// </summary>
    public async Task AdvanceLoserAsync(TournamentMatchModel match, CancellationToken ct)
    {
        if (!match.LoserNextMatchId.HasValue || !match.LoserNextMatchSlot.HasValue)
        {
            return;
        }

        var loserId = ResolveLoserParticipantId(match);
        if (!loserId.HasValue)
        {
            return;
        }

        await FillSlotAndResolveAsync(match.LoserNextMatchId.Value, match.LoserNextMatchSlot.Value, loserId.Value, ct);
    }

    private async Task FillSlotAndResolveAsync(int matchId, byte slot, int participantId, CancellationToken ct)
    {
        var next = await tournamentRepository.GetMatchAsync(matchId, ct);
        if (next is null)
        {
            return;
        }

        if (slot == 1)
        {
            next.Participant1Id = participantId;
        }
        else
        {
            next.Participant2Id = participantId;
        }

        // Navigation properties are cleared so the update relies on the new ids and cannot carry a
        // stale participant object back into the slot.
        next.Participant1 = null;
        next.Participant2 = null;

        var resolvedWalkover = false;

        // A walkover still waiting for a winner is settled here when exactly one slot is filled;
        // with both or neither filled it stays open.
        if (next.Status == TournamentMatchStatus.Walkover && !next.WalkoverWinnerId.HasValue)
        {
            if (next.Participant1Id.HasValue != next.Participant2Id.HasValue)
            {
                // Exactly one id is set at this point, so the ?? picks the sole occupant.
                next.WalkoverWinnerId = next.Participant1Id ?? next.Participant2Id;
                resolvedWalkover = true;
            }
        }

        // The slot is saved before cascading, so the recursive calls read a next match that
        // already holds this participant.
        await tournamentRepository.UpdateMatchAsync(next, ct);

        // A walkover settled here advances its own winner and loser at once; this recursion walks
        // a chain of byes until a match with two or no occupants is reached.
        if (resolvedWalkover)
        {
            await AdvanceWinnerAsync(next, ct);
            await AdvanceLoserAsync(next, ct);
        }
    }

    public static int? ResolveWinnerParticipantId(TournamentMatchModel match)
    {
        if (match.Status == TournamentMatchStatus.Walkover)
        {
            // A walkover without a WalkoverWinnerId is a "no winner" bye; it is returned as is
            // instead of picking a winner from leftover scores, so "no winner" propagates forward.
            return match.WalkoverWinnerId;
        }

        if (match.Status == TournamentMatchStatus.Completed && match.Score1.HasValue && match.Score2.HasValue && match.Score1.Value != match.Score2.Value)
        {
            return match.Score1.Value > match.Score2.Value ? match.Participant1Id : match.Participant2Id;
        }

        return null;
    }

    /// <summary>
    /// Both slots must be filled; a bye match has no loser to send on even when it has a winner.
    /// </summary>
    private static int? ResolveLoserParticipantId(TournamentMatchModel match)
    {
        if (match.Participant1Id is null || match.Participant2Id is null)
        {
            return null;
        }

        if (match.Status == TournamentMatchStatus.Walkover && match.WalkoverWinnerId.HasValue)
        {
            return match.WalkoverWinnerId.Value == match.Participant1Id.Value
                ? match.Participant2Id
                : match.Participant1Id;
        }

        if (match.Status == TournamentMatchStatus.Completed && match.Score1.HasValue && match.Score2.HasValue && match.Score1.Value != match.Score2.Value)
        {
            return match.Score1.Value > match.Score2.Value ? match.Participant2Id : match.Participant1Id;
        }

        // score-less Draw, or a no-winner walkover (both null — neither side advances)
        return null;
    }

    /// <summary>
    /// With a null id it returns null; with an id in neither slot it returns Participant1Id.
    /// </summary>
    public static int? OtherSide(TournamentMatchModel match, int? oneSideId)
    {
        if (!oneSideId.HasValue)
        {
            return null;
        }

        return oneSideId == match.Participant1Id ? match.Participant2Id : match.Participant1Id;
    }

    /// <summary>
    /// Re-advances a corrected match's winner into its downstream match slot.
    /// Called after a bracket-match save flips who won. Returns
    /// <c>(false, true)</c> when the downstream match is already in motion or
    /// has itself advanced further, so its stored result is not re-pointed.
    /// </summary>
    public async Task<(bool Applied, bool AlreadyAdvanced)> ReadvanceChainAsync(
        int? nextMatchId,
        byte? slot,
        int? oldOccupantId,
        int? newOccupantId,
        IReadOnlyList<TournamentMatchModel> allMatches,
        CancellationToken ct)
    {
        // Without the previous occupant there is nothing to match the slot against, so nothing is
        // re-pointed.
        if (!nextMatchId.HasValue || !slot.HasValue || !oldOccupantId.HasValue)
        {
            return (false, false);
        }

        // The in-memory list is checked first so edits already made to those instances are seen;
        // the repository is only asked for matches missing from it.
        var next = allMatches.FirstOrDefault(m => m.Id == nextMatchId.Value)
                   ?? await tournamentRepository.GetMatchAsync(nextMatchId.Value, ct);
        if (next is null)
        {
            logger.LogWarning(
                "Edit-score: downstream match {NextMatchId} referenced by an edited match was not found",
                nextMatchId.Value);
            return (false, false);
        }

        var slotOccupant = slot == 1 ? next.Participant1Id : next.Participant2Id;
        // The slot no longer holds the old winner, so it was changed another way and is left as it
        // is.
        if (slotOccupant != oldOccupantId)
        {
            return (false, false);
        }

        if (IsTerminalPlaceShell(next))
        {
            // The shell is the place itself: overwrite its occupant, repin its walkover winner
            // and stop — the downstream graph is never followed.
            if (slot == 1)
            {
                next.Participant1Id = newOccupantId;
            }
            else
            {
                next.Participant2Id = newOccupantId;
            }

            // The shell holds a single occupant, so its walkover winner must track that occupant
            // or the awarded place would still name the old one.
            next.WalkoverWinnerId = newOccupantId;
            next.Participant1 = null;
            next.Participant2 = null;
            await tournamentRepository.UpdateMatchAsync(next, ct);
            return (true, false);
        }

        // Checked after the shell case on purpose: a shell is itself in Walkover status and would
        // otherwise always be refused.
        if (IsDownstreamInMotion(next) || await HasAdvancedFurtherAsync(next, allMatches, ct))
        {
            return (false, true);
        }

        if (slot == 1)
        {
            next.Participant1Id = newOccupantId;
        }
        else
        {
            next.Participant2Id = newOccupantId;
        }

        next.Participant1 = null;
        next.Participant2 = null;
        await tournamentRepository.UpdateMatchAsync(next, ct);
        return (true, false);
    }

    /// <summary>
    /// A terminal walkover match that awards a place: Walkover status, tagged <c>PlaceAwarded</c>,
    /// feeding no further match, with no game started and exactly one slot filled.
    /// Such a match may have its occupant re-pointed instead of tripping the
    /// "already advanced" edit lock.
    /// </summary>
    private static bool IsTerminalPlaceShell(TournamentMatchModel match) =>
        match.Status == TournamentMatchStatus.Walkover &&
        match.PlaceAwarded.HasValue &&
        !match.NextMatchId.HasValue &&
        !match.LoserNextMatchId.HasValue &&
        !match.GameId.HasValue &&
        match.Participant1Id.HasValue != match.Participant2Id.HasValue;

    /// <summary>
    /// A downstream match that has left the unplayed state (active, in progress, completed or
    /// walkover); re-advancing into it would silently re-point a real result.
    /// </summary>
    private static bool IsDownstreamInMotion(TournamentMatchModel next) =>
        next.Status is
            TournamentMatchStatus.Active or
            TournamentMatchStatus.InProgress or
            TournamentMatchStatus.Completed or
            TournamentMatchStatus.Walkover;

    /// <summary>
    /// True when the match already filled its winner or loser target slot, whoever sits there.
    /// </summary>
    private async Task<bool> HasAdvancedFurtherAsync(
        TournamentMatchModel match,
        IReadOnlyList<TournamentMatchModel> allMatches,
        CancellationToken ct)
    {
        if (await IsSlotOccupiedAsync(match.NextMatchId, match.NextMatchSlot, allMatches, ct))
        {
            return true;
        }

        if (await IsSlotOccupiedAsync(match.LoserNextMatchId, match.LoserNextMatchSlot, allMatches, ct))
        {
            return true;
        }

        return false;
    }

    private async Task<bool> IsSlotOccupiedAsync(
        int? nextMatchId,
        byte? slot,
        IReadOnlyList<TournamentMatchModel> allMatches,
        CancellationToken ct)
    {
        if (!nextMatchId.HasValue || !slot.HasValue)
        {
            return false;
        }

        var candidate = allMatches.FirstOrDefault(m => m.Id == nextMatchId.Value)
                        ?? await tournamentRepository.GetMatchAsync(nextMatchId.Value, ct);
        if (candidate is null)
        {
            return false;
        }

        // Any occupant counts; a slot filled from a different source also blocks the re-advance.
        return slot == 1
            ? candidate.Participant1Id.HasValue
            : candidate.Participant2Id.HasValue;
    }
}
