/*
 * Validates and applies two match transitions: starting a called match, and recording a submitted
 * score. Both methods load the tournament and match through the tournament provider, reject bad
 * input with a TournamentServiceError in the returned tuple, stamp times from the injected time
 * provider, persist with UpdateMatchAsync and then call NotifyDataChanged. A score from an
 * organizer completes the match and runs rating confirmation, bracket advancement and follow-up
 * scheduling. A score from a participant is only stored.
 */
using System.Collections.Frozen;
using System.Collections.Immutable;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.PushNotifications;
using ALDENO.Types;

namespace ALDENO.Tournaments;

/// <summary>
/// Implements tournament business actions and applies model transitions through formal IDataProvider methods.
/// </summary>
public partial class TournamentService : ITournamentService
{
    private enum CoOrganizerNotificationKind { Assigned, Removed, RightChanged }
    private enum TournamentNotificationKind { Invited, Registered }

    /// <summary>
    /// Moves a match from Called to Active. It accepts a requester who passes CanManage or who is
    /// either participant.
    /// </summary>
    public async Task<(TournamentMatchModel? match, TournamentServiceError? error)> StartMatchAsync(
        int tournamentId,
        int matchId,
        int requesterId,
        bool isAdmin,
        CancellationToken ct = default)
    {
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }

        var match = await _tournamentProvider.GetMatchAsync(matchId, ct);
        // A match belonging to another tournament gets the same MatchNotFound result as a missing
        // one, so ids cannot cross tournaments.
        if (match == null || match.TournamentId != tournamentId)
        {
            return (null, TournamentServiceError.MatchNotFound);
        }

        if (match.Status != TournamentMatchStatus.Called)
        {
            return (null, TournamentServiceError.InvalidMatchStatus);
        }

        // An empty participant slot yields null, which never equals requesterId, so that side
        // simply fails to match.
        var isParticipant = match.Participant1?.PlayerId == requesterId || match.Participant2?.PlayerId == requesterId;
        if (!CanManage(tournament, requesterId, isAdmin) && !isParticipant)
        {
            return (null, TournamentServiceError.Forbidden);
        }

        match.StartedAt = _timeProvider.GetUtcNow().UtcDateTime;
        match.Status = TournamentMatchStatus.Active;
        match = await _tournamentProvider.UpdateMatchAsync(match, ct);
        NotifyDataChanged(tournamentId, TournamentChange.MatchCall);
        return (match, null);
    }

    /// <summary>
    /// The parameter order here is matchId before tournamentId, the reverse of StartMatchAsync.
    /// </summary>
    public async Task<(TournamentMatchModel? match, TournamentServiceError? error)> SubmitScoreAsync(
        int matchId,
        int tournamentId,
        int playerId,
        decimal score1,
        decimal score2,
        bool isOrganizer,
        CancellationToken ct = default)
    {
        var match = await _tournamentProvider.GetMatchAsync(matchId, ct);
        if (match == null || match.TournamentId != tournamentId)
        {
            return (null, TournamentServiceError.MatchNotFound);
        }

        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        // A missing tournament is reported as TournamentNotActive, not TournamentNotFound.
        if (tournament == null || tournament.Status != TournamentStatus.Active)
        {
            return (null, TournamentServiceError.TournamentNotActive);
        }

        var isParticipant = match.Participant1?.PlayerId == playerId || match.Participant2?.PlayerId == playerId;
        // This check runs before the participant check, so a non-organizer participant in
        // organizer-only mode gets OrganizerOnly rather than NotParticipant.
        if (tournament.ResultInputMode == ResultInputMode.OrganizerOnly && !isOrganizer)
        {
            return (null, TournamentServiceError.OrganizerOnly);
        }

        if (!isOrganizer && !isParticipant)
        {
            return (null, TournamentServiceError.NotParticipant);
        }

        if (match.Status == TournamentMatchStatus.Completed || match.Status == TournamentMatchStatus.Walkover)
        {
            return (null, TournamentServiceError.MatchAlreadyCompleted);
        }

        // Called, Active and InProgress matches accept scores. A Scheduled match accepts them only
        // when the tournament allows self-scheduled scores.
        var isCalledOrStarted = match.Status is TournamentMatchStatus.InProgress or TournamentMatchStatus.Active or TournamentMatchStatus.Called;
        var allowGroupScheduledSelfScore = tournament.AllowSelfScheduledScores && match.Status == TournamentMatchStatus.Scheduled;
        if (!isCalledOrStarted && !allowGroupScheduledSelfScore)
        {
            return (null, TournamentServiceError.MatchNotStarted);
        }

        // Ties are rejected before the range check, so 3 and 3 returns MatchScoreTieNotAllowed
        // even when 3 is out of range.
        if (score1 == score2)
        {
            return (null, TournamentServiceError.MatchScoreTieNotAllowed);
        }

        if (IsScoreOutOfRange(tournament, score1, score2))
        {
            return (null, TournamentServiceError.MatchScoreOutOfRange);
        }

        var now = _timeProvider.GetUtcNow().UtcDateTime;
        match.Score1 = score1;
        match.Score2 = score2;
        match.SubmittedById = playerId;
        match.SubmitDate = now;
        // The ??= operator keeps existing timestamps. A Scheduled match scored directly gets
        // StartedAt and EndedAt both set to now.
        match.StartedAt ??= now;
        match.EndedAt ??= now;
        if (isOrganizer || tournament.ResultInputMode == ResultInputMode.OrganizerOnly)
        {
            match.Status = TournamentMatchStatus.Completed;
            match.ConfirmedById = playerId;
            match.ConfirmDate = now;
            // Rating confirmation is skipped for one-day formats, but advancement still runs.
            if (!tournament.IsOneDayFormat)
            {
                await ConfirmMatchWithRatingAsync(match, tournament.Chat?.TelegramChatId, ct);
            }
            // Winner and loser are advanced before the match is saved. The second-stage and
            // next-match steps then run on the saved match's table number.
            await _matchAdvancer.AdvanceWinnerAsync(match, ct);
            await _matchAdvancer.AdvanceLoserAsync(match, ct);
            match = await _tournamentProvider.UpdateMatchAsync(match, ct);
            await TryBuildSecondStageAsync(tournamentId, ct);
            await TryCallNextMatchAsync(tournament, match.TableNumber, ct);
        }
        else
        {
            // A participant submission leaves ConfirmedById and ConfirmDate unset and marks the
            // match InProgress.
            match.Status = TournamentMatchStatus.InProgress;
            match = await _tournamentProvider.UpdateMatchAsync(match, ct);
        }

        NotifyDataChanged(tournamentId, TournamentChange.Score);
        return (match, null);
    }
}
