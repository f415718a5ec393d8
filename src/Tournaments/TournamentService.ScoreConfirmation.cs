/*
 * Confirms submitted tournament match scores, re-rates already finished matches after a score
 * edit, and refreshes the registration announcement message. ConfirmScoreAsync checks the match,
 * tournament, status and caller, marks the match completed, optionally rates it, advances players,
 * saves, and then triggers stage building, the next table call and a change notification.
 * ReRateFinishedMatchAsync either creates the first rating game for a finished match or re-rates
 * its existing game, and then saves the match and notifies. RefreshAnnouncementAsync edits the
 * stored announcement only while registration is open, and it logs failures instead of throwing
 * them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.DataProviders.Models;
using Microsoft.EntityFrameworkCore;
using ALDENO.Types;
using ALDENO.Services;
using ALDENO.PushNotifications;
using ALDENO.Exceptions;
using ALDENO.Helpers;
using ALDENO.Extensions;

namespace ALDENO.Tournaments;

public partial class TournamentService : ITournamentService
{
public async Task<(TournamentMatchModel? match, TournamentServiceError? error)> ConfirmScoreAsync(int matchId, int tournamentId, int playerId, bool isOrganizer, CancellationToken ct = default)
{
    var match = await _tournamentProvider.GetMatchAsync(matchId, ct);
    // A match that exists but belongs to another tournament is reported as not found, the same as
    // a missing one.
    if (match == null || match.TournamentId != tournamentId)
    {
        return (null, TournamentServiceError.MatchNotFound);
    }

    // Only an InProgress match can be confirmed, so confirming twice fails with
    // MatchNotWaitingConfirmation.
    if (match.Status != TournamentMatchStatus.InProgress)
    {
        return (null, TournamentServiceError.MatchNotWaitingConfirmation);
    }

    // An organizer passes even when not playing in the match; anyone else must be one of its two
    // participants.
    if (match.Participant1?.PlayerId != playerId && match.Participant2?.PlayerId != playerId && !isOrganizer)
    {
        return (null, TournamentServiceError.Forbidden);
    }

    // The player who submitted the score cannot confirm it; the opponent or an organizer does.
    if (match.SubmittedById == playerId && !isOrganizer)
    {
        return (null, TournamentServiceError.CannotConfirmOwnScore);
    }

    // The tournament may come back null; rating and the next-match call are then skipped, but
    // completion and advancement still happen.
    var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, false, false, false, null, ct);

    var now = _timeProvider.GetUtcNow().UtcDateTime;
    match.Status = TournamentMatchStatus.Completed;
    match.ConfirmedById = playerId;
    match.ConfirmDate = now;
    // An EndedAt that is already set is kept; only a missing one takes the confirmation time.
    match.EndedAt = match.EndedAt ?? now;

    // Rating runs only when the tournament is known and not in one-day format.
    if (tournament != null && !tournament.IsOneDayFormat)
    {
        await ConfirmMatchWithRatingAsync(match, tournament.Chat?.TelegramChatId, ct);
    }

    // Advancement runs on the in-memory match before it is saved, and the second-stage build and
    // next-match call only run after the save.
    await _matchAdvancer.AdvanceWinnerAsync(match, ct);
    await _matchAdvancer.AdvanceLoserAsync(match, ct);
    match = await _tournamentProvider.UpdateMatchAsync(match, ct);
    await TryBuildSecondStageAsync(tournamentId, ct);
    if (tournament != null)
    {
        // The table number comes from the match returned by the save.
        await TryCallNextMatchAsync(tournament, match.TableNumber, ct);
    }

    NotifyDataChanged(tournamentId, TournamentChange.Score);
    return (match, default);
}

    /// <summary>
    /// The score edit has two paths: with no GameId the match is rated for the first time, and
    /// otherwise its existing game is re-rated. Every successful path reports NoDownstreamEffect.
    /// </summary>
    private async Task<(TournamentMatchModel? match, ScoreEditImpact impact, TournamentServiceError? error)> ReRateFinishedMatchAsync(TournamentModel tournament, TournamentMatchModel match, int requesterId, decimal score1, decimal score2, CancellationToken ct)
    {
        // Walkovers and matches missing a participant have no rating game, so they cannot be
        // re-rated.
        if (match.IsWalkover || match.Participant1 == null || match.Participant2 == null)
        {
            return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.MatchNotRated);
        }

        var now = _timeProvider.GetUtcNow().UtcDateTime;
        if (match.GameId == null)
        {
            // Both hands are fetched or created before rating, using each participant's hand type.
            var hand1 = await _dbService.GetOrCreatePlayerHandAsync(match.Participant1.PlayerId, match.Participant1.HandType, ct);
            var hand2 = await _dbService.GetOrCreatePlayerHandAsync(match.Participant2.PlayerId, match.Participant2.HandType, ct);

            match.Score1 = score1;
            match.Score2 = score2;
            match.SubmittedById = requesterId;
            match.SubmitDate = now;
            // The requester is recorded as both submitter and confirmer, because the edit needs no
            // second confirmation.
            match.ConfirmedById = requesterId;
            match.ConfirmDate = now;

            var game = await _ratingSystem.ConfirmTournamentMatchAsync(match, hand1, hand2, tournament.Chat?.TelegramChatId);
            match.GameId = game.Id;
            match = await _tournamentProvider.UpdateMatchAsync(match, ct);
            // The old deltas are passed as 0 because there was no earlier game. For example, a new
            // game with deltas +12 and −12 is passed as 0→12 and 0→−12.
            await ShiftParticipantsRatingDeltaAsync(match, game.PlayerHand1?.PlayerId, 0, 0, game.RatingDelta1, game.RatingDelta2, ct);
            NotifyDataChanged(tournament.Id, TournamentChange.Score);
            await NotifyFinishedMatchRatingChangeAsync(tournament, match, game, false, ct);
            match.Game = game;
            return (match, ScoreEditImpact.NoDownstreamEffect, default);
        }

        var existingGame = await _gameRepository.GetGameAsync(match.GameId.Value);
        if (existingGame == null)
        {
            return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.MatchNotRated);
        }

        // The previous deltas are read before re-rating so that both the old and new values can be
        // passed on to the participants' deltas.
        var oldDelta1 = existingGame.RatingDelta1;
        var oldDelta2 = existingGame.RatingDelta2;

        GameModel rerateResult;
        try
        {
            rerateResult = await _ratingSystem.ReRateTournamentMatchAsync(match.GameId.Value, score1, score2);
        }
        catch (Exception ex) when (ex is GameDiscardedException or GameConfirmationException or GameNotFoundException)
        {
            return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.MatchNotRated);
        }

        match.Score1 = score1;
        match.Score2 = score2;
        match.SubmittedById = requesterId;
        match.SubmitDate = now;
        match.ConfirmedById = requesterId;
        match.ConfirmDate = now;
        match = await _tournamentProvider.UpdateMatchAsync(match, ct);
        await ShiftParticipantsRatingDeltaAsync(match, rerateResult.PlayerHand1?.PlayerId, oldDelta1, oldDelta2, rerateResult.RatingDelta1, rerateResult.RatingDelta2, ct);
        NotifyDataChanged(tournament.Id, TournamentChange.Score);
        await NotifyFinishedMatchRatingChangeAsync(tournament, match, rerateResult, false, ct);
        // The game is attached after the save, so the returned match carries the new rating
        // result.
        match.Game = rerateResult;
        return (match, ScoreEditImpact.NoDownstreamEffect, default);
    }

    private async Task RefreshAnnouncementAsync(int tournamentId, CancellationToken ct)
    {
        try
        {
            var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, true, false, false, null, ct);
            // Nothing is done when no announcement message was recorded.
            if (tournament?.AnnouncementMessageId == null || tournament.AnnouncementChatId == null)
            {
                return;
            }

            // The announcement is edited only during registration; in any other status it is left
            // as it is.
            if (tournament.Status != TournamentStatus.Registration)
            {
                return;
            }

            var cultureInfo = CultureInfoHelper.GetCultureInfo(tournament.Chat?.LanguageCode);
            var text = BuildAnnouncementText(tournament, cultureInfo, true, null);
            var keyboard = BuildAnnouncementKeyboard(tournament.Id, cultureInfo);
            await _botClient.SafeEditMessageText(
                _logger,
                tournament.AnnouncementChatId.Value,
                tournament.AnnouncementMessageId.Value,
                text,
                ParseMode.Html,
                null,
                Telegram.Bot.Types.LinkPreviewOptions.Disabled,
                keyboard,
                cancellationToken: ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to refresh registration announcement for tournament {TournamentId}", tournamentId);
        }
    }
}
