/*
 * Applies organizer changes to tournament matches after play: recording walkovers, editing scores
 * and cancelling rated games. Each public mutation loads and checks the match, the tournament and
 * the requester. It then writes the match through the tournament provider and re-routes players
 * through the bracket via the match advancer. Every mutation ends in NotifyDataChanged, which
 * invalidates the read cache at once and does the rest of the refresh fan-out on a background
 * task. Rating reversal shifts each participant's stored delta by the change in game delta, after
 * IsParticipant1Hand1 works out which game hand belongs to which participant.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using ALDENO.Cache;
using ALDENO.Configuration;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.PushNotifications;
using ALDENO.RatingSystems;
using ALDENO.Types;
using ALDENO.Tournaments.Schedulers;

namespace ALDENO.Tournaments;

public partial class TournamentService : ITournamentService
{
  /// <summary>
  /// Invalidates the cached tournament read model and signals a refresh to participants and organizers.
  /// Fire‑and‑forget — never blocks DB writes.
  /// </summary>
  private void NotifyDataChanged(int tournamentId, TournamentChange change)
  {
    // The cache is invalidated synchronously, before the background task starts, so a read right
    // after the write cannot get the stale cached model even if the fan-out below fails or runs
    // late.
    _readCache?.Invalidate(tournamentId);

    // The task is discarded and gets CancellationToken.None, so the caller returns at once and
    // request cancellation does not stop the version bump or the signal.
    _ = Task.Run(async () =>
    {
      try
      {
        // Bump the tournament-level version counter before fanning out, so every downstream
        // snapshot GET sees a different version and re-fetches.
        await _tournamentProvider.BumpVersionAsync(tournamentId, CancellationToken.None);

        // Recipients are the active participants plus the organizer and co-organizers.
        var participants = await _tournamentProvider.GetActiveParticipantsAsync(tournamentId);
        // If the tournament is no longer found, only the active participants are signalled.
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId);
        // Nothing removes duplicates, so an organizer who also plays appears twice in the list
        // handed to the debouncer.
        var recipients = participants.Select(p => p.PlayerId).ToList();
        if (tournament != null)
        {
          recipients.Add(tournament.OrganizerId);
          recipients.AddRange(tournament.CoOrganizers.Select(c => c.PlayerId));
        }
        _refreshDebouncer.Signal(tournamentId, recipients, change);
      }
      catch (Exception ex)
      {
        // Notification is best-effort: a failure must never surface to the DB-write caller.
        _logger.LogWarning(ex, "Failed to fan out data-changed refresh for tournament {TournamentId}", tournamentId);
      }
    }, CancellationToken.None);
  }

  /// <summary>
  /// Fans out a refresh for every live tournament the player participates in.
  /// </summary>
  public async Task NotifyPlayerRttfChangedAsync(int playerId, CancellationToken ct = default)
  {
    // An empty list signals nothing; each id gets its own fire-and-forget fan-out, so the loop
    // does not wait for any of them.
    var ids = await _tournamentProvider.GetLiveTournamentIdsForPlayerAsync(playerId, ct);
    foreach (var id in ids)
    {
      NotifyDataChanged(id, TournamentChange.Participants);
    }
  }

  /// <summary>
  /// Validation runs in this order: tournament exists, match belongs to it, match not already
  /// decided, winner is in the match. Only after all of these pass is the match written, advanced
  /// and announced.
  /// </summary>
  public async Task<(TournamentMatchModel? match, TournamentServiceError? error)> RecordWalkoverAsync(
    int tournamentId, int matchId, int winnerId, int requesterId, CancellationToken ct = default)
  {
    var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
    if (tournament == null)
    {
      return (null, TournamentServiceError.TournamentNotFound);
    }

    var match = await _tournamentProvider.GetMatchAsync(matchId, ct);
    if (match == null || match.TournamentId != tournamentId)
    {
      return (null, TournamentServiceError.MatchNotFound);
    }

    // A match that is Completed or already a Walkover cannot be turned into a walkover; any other
    // status can.
    if (match.Status is TournamentMatchStatus.Completed or TournamentMatchStatus.Walkover)
    {
      return (null, TournamentServiceError.MatchAlreadyCompleted);
    }

    // The winner must hold one of the two slots. If only one slot is filled, a walkover to that
    // player still passes, because null never equals winnerId.
    if (winnerId != match.Participant1Id && winnerId != match.Participant2Id)
    {
      return (null, TournamentServiceError.NotParticipant);
    }

    // A score entered during play is wiped, so the walkover row carries no score next to its
    // WinnerId.
    if (match.Status == TournamentMatchStatus.InProgress)
    {
      match.Score1 = null;
      match.Score2 = null;
      match.SubmittedById = null;
      match.SubmitDate = null;
    }

    match.IsWalkover = true;
    match.WalkoverWinnerId = winnerId;
    match.Status = TournamentMatchStatus.Walkover;
    match.ConfirmedById = requesterId;
    match.ConfirmDate = _timeProvider.GetUtcNow().UtcDateTime;

    // The advancers below work on the match as returned by the save, not on the local copy.
    match = await _tournamentProvider.UpdateMatchAsync(match, ct);

    await _matchAdvancer.AdvanceWinnerAsync(match, ct);
    // Both the winner's and the loser's next slots are filled, then the second stage gets a chance
    // to be built now that this result exists.
    await _matchAdvancer.AdvanceLoserAsync(match, ct);
    await TryBuildSecondStageAsync(tournamentId, ct);

    // The match's table is free now, so the next match can be called to the same table number.
    await TryCallNextMatchAsync(tournament, match.TableNumber, ct);

    // Walkover sets WinnerId/Status, which drives standings — full refresh.
    NotifyDataChanged(tournamentId, TournamentChange.Score);

    return (match, null);
  }

  /// <summary>
  /// Returns true only for a non-admin on a Finished tournament whose results have a publish time.
  /// Active tournaments and unpublished results never expire.
  /// </summary>
  private bool IsEditWindowExpired(TournamentModel tournament, bool isAdmin)
  {
    if (isAdmin || tournament.Status != TournamentStatus.Finished || tournament.ResultsPublishedAt == null)
    {
      return false;
    }

    var deadline = tournament.ResultsPublishedAt.Value + TimeSpan.FromDays(_settings.Configuration.TournamentEditTimeoutDays);
    // Example: published at noon on day 0 with a timeout of 7 days, edits pass until exactly noon
    // on day 7 and fail after it, because the comparison is strict.
    return _timeProvider.GetUtcNow().UtcDateTime > deadline;
  }

  /// <summary>
  /// Edits the score of any already played (Completed) match – organizer (co-organizer) or admin on behalf of an
  /// organizer. Draws are rejected (like normal match confirmation). While the tournament is still Active the winner is
  /// re-propagated and a winner/loser change voids every downstream match (score kept, slot cleared, child un-played);
  /// on a Finished tournament the result is final, downstream is left untouched and the participants' ratings
  /// are re-rated. Unplayed matches and walkovers are rejected.
  /// </summary>
  public async Task<(TournamentMatchModel? match, ScoreEditImpact impact, TournamentServiceError? error)> EditMatchScoreAsync(
    int tournamentId, int matchId, int requesterId, bool isOrganizer, bool isAdmin,
    decimal score1, decimal score2, CancellationToken ct = default)
  {
    var match = await _tournamentProvider.GetMatchAsync(matchId, ct);
    if (match == null || match.TournamentId != tournamentId)
    {
      return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.MatchNotFound);
    }

    var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
    if (tournament == null)
    {
      return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.TournamentNotFound);
    }

    // The caller's isOrganizer flag or being the tournament's own organizer is enough; isAdmin
    // alone does not grant access here.
    var isTournamentOrganizer = tournament.OrganizerId == requesterId;
    if (!isOrganizer && !isTournamentOrganizer)
    {
      return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.Forbidden);
    }

    // Score edits are only allowed while the tournament is Active or already Finished.
    if (tournament.Status != TournamentStatus.Active && tournament.Status != TournamentStatus.Finished)
    {
      return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.TournamentNotActive);
    }

    // isAdmin only lifts the time window; it is not a permission check.
    if (IsEditWindowExpired(tournament, isAdmin))
    {
      return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.EditWindowExpired);
    }

    if (match.Status != TournamentMatchStatus.Completed)
    {
      return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.MatchNotCompleted);
    }

    // A Completed match with an empty slot gets the same error as an unplayed one.
    if (match.Participant1Id == null || match.Participant2Id == null)
    {
      return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.MatchNotCompleted);
    }

    // This is decimal equality, so 3 and 3.0 count as a tie.
    if (score1 == score2)
    {
      return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.MatchScoreTieNotAllowed);
    }

    if (IsScoreOutOfRange(tournament, score1, score2))
    {
      return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.MatchScoreOutOfRange);
    }

    if (tournament.Status == TournamentStatus.Finished)
    {
      // Finished tournaments branch off before the GameId lock below, so a match with a rated game
      // can still be re-rated once the tournament has finished.
      return await ReRateFinishedMatchAsync(tournament, match, requesterId, score1, score2, ct);
    }

    if (match.GameId != null)
    {
      // A game already exists for this match, so its score is locked.
      return (null, ScoreEditImpact.NoDownstreamEffect, TournamentServiceError.MatchScoreLocked);
    }

    // The old winner is read before the scores are overwritten and the new one after. Example: 3:1
    // changed to 1:3 moves the winner from participant 1 to participant 2, which takes the
    // re-advance path.
    var oldWinnerId = BracketProgression.ResolveWinnerParticipantId(match);
    var now = _timeProvider.GetUtcNow().UtcDateTime;

    match.Score1 = score1;
    match.Score2 = score2;
    match.SubmittedById = requesterId;
    match.SubmitDate = now;
    // An organizer edit counts as both submission and confirmation, so the same requester and
    // timestamp fill both.
    match.ConfirmedById = requesterId;
    match.ConfirmDate = now;

    var newWinnerId = BracketProgression.ResolveWinnerParticipantId(match);

    match = await _tournamentProvider.UpdateMatchAsync(match, ct);

    // With an unchanged winner, the downstream slots already hold the right players, so only a
    // score refresh is needed.
    if (oldWinnerId == newWinnerId)
    {
      NotifyDataChanged(tournamentId, TournamentChange.Score);
      return (match, ScoreEditImpact.NoDownstreamEffect, null);
    }

    // The list is fetched after the save, so it already holds the edited match's new scores.
    var allMatches = await _tournamentProvider.GetMatchesAsync(tournamentId, ct);
    // The losers are the opposite sides of the old and new winners. The loser chain uses them the
    // same way the winner chain uses the winners.
    var oldLoserId = BracketProgression.OtherSide(match, oldWinnerId);
    var newLoserId = BracketProgression.OtherSide(match, newWinnerId);

    // A group-round match feeds no bracket chain; the edit affects later stages only if they already exist.
    var flags = TournamentFormatCatalog.GetFlags(tournament.Schema?.Type);
    // If Schema is null or its flags are null, the pattern is false and the match goes through the
    // bracket path. Group matches are not re-advanced; the edit is reported as Downstream only if
    // some non-group match already exists.
    if (flags is { Groups: true } && GroupRoundCoding.IsGroupRound(match.Round))
    {
      var hasLaterStageMatch = allMatches.Any(m => !GroupRoundCoding.IsGroupRound(m.Round));
      NotifyDataChanged(tournamentId, TournamentChange.Score);
      return (match, hasLaterStageMatch ? ScoreEditImpact.Downstream : ScoreEditImpact.NoDownstreamEffect, null);
    }

    // Each chain swaps the old player for the new one from the given next match and slot onward.
    // Its result tells whether a later match had already gone ahead (AlreadyAdvanced) or whether a
    // slot was changed (Applied).
    var winnerChain = await _matchAdvancer.ReadvanceChainAsync(
      match.NextMatchId, match.NextMatchSlot, oldWinnerId, newWinnerId, allMatches, ct);
    var loserChain = await _matchAdvancer.ReadvanceChainAsync(
      match.LoserNextMatchId, match.LoserNextMatchSlot, oldLoserId, newLoserId, allMatches, ct);

    // Scores/ranking/pairs can change downstream even with the winner unchanged, so always refresh score.
    NotifyDataChanged(tournamentId, TournamentChange.Score);

    // AlreadyAdvanced on either chain outranks Applied. Example: winner chain Applied and loser
    // chain AlreadyAdvanced gives Downstream.
    var impact = (winnerChain.AlreadyAdvanced || loserChain.AlreadyAdvanced) ? ScoreEditImpact.Downstream :
      (winnerChain.Applied || loserChain.Applied) ? ScoreEditImpact.DownstreamScoreChanged :
      ScoreEditImpact.NoDownstreamEffect;
    return (match, impact, null);
  }

  /// <summary>
  /// Cancels the rated game of a match: discards it (reversing the ratings), unlinks it from the match,
  /// takes the participants' rating deltas back and notifies the chat and the players.
  /// </summary>
  public async Task<(TournamentMatchModel? match, TournamentServiceError? error)> CancelMatchAsync(
    int tournamentId, int matchId, int requesterId, bool isOrganizer, bool isAdmin, CancellationToken ct = default)
  {
    var match = await _tournamentProvider.GetMatchAsync(matchId, ct);
    if (match == null || match.TournamentId != tournamentId)
    {
      return (null, TournamentServiceError.MatchNotFound);
    }

    var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
    if (tournament == null)
    {
      return (null, TournamentServiceError.TournamentNotFound);
    }

    // Permission is the same as for a score edit; the match status and tournament status are not
    // checked, only whether a game is linked.
    if (!isOrganizer && tournament.OrganizerId != requesterId)
    {
      return (null, TournamentServiceError.Forbidden);
    }

    if (IsEditWindowExpired(tournament, isAdmin))
    {
      return (null, TournamentServiceError.EditWindowExpired);
    }

    if (match.GameId == null)
    {
      return (null, TournamentServiceError.MatchNotRated);
    }

    var gameId = match.GameId.Value;
    // The game is read before it is discarded, because its start ratings and deltas are needed
    // afterwards for the reversal and the messages.
    var before = await _gameRepository.GetGameAsync(gameId);
    if (before == null)
    {
      return (null, TournamentServiceError.MatchNotRated);
    }

    var discarded = await _gameRepository.DiscardTournamentGameAsync(gameId, requesterId);
    if (discarded == null)
    {
      return (null, TournamentServiceError.MatchNotRated);
    }

    // Both the id and the navigation property are cleared, so the saved match no longer refers to
    // the game.
    match.GameId = null;
    match.Game = null;

    match = await _tournamentProvider.UpdateMatchAsync(match, ct);
    // The new deltas are 0, so each participant loses exactly this game's delta. Example: a stored
    // delta of 12 with a game delta of +5 becomes 12 + (0 − 5) = 7.
    await ShiftParticipantsRatingDeltaAsync(match, before.PlayerHand1?.PlayerId, before.RatingDelta1, before.RatingDelta2, 0, 0, ct);
    NotifyDataChanged(tournamentId, TournamentChange.Score);
    await NotifyFinishedMatchRatingChangeAsync(tournament, match, before, cancelled: true, ct);

    return (match, null);
  }

  /// <summary>
  /// Whether participant 1 holds the game's first hand.
  /// </summary>
  private static bool IsParticipant1Hand1(TournamentMatchModel match, int? hand1PlayerId)
  {
    // An unknown hand-1 player, or a missing participant 2, is taken to mean participant 1 holds
    // hand 1.
    return hand1PlayerId == null || match.Participant2?.PlayerId != hand1PlayerId;
  }

  /// <summary>
  /// Shifts each participant's stored rating delta by the difference between the new and the old game delta
  /// of the hand that participant holds (participant1 may sit on either side of the game).
  /// </summary>
  private async Task ShiftParticipantsRatingDeltaAsync(TournamentMatchModel match, int? hand1PlayerId, int oldDelta1, int oldDelta2, int newDelta1, int newDelta2, CancellationToken ct)
  {
    var isHand1Ours = IsParticipant1Hand1(match, hand1PlayerId);
    var updates = new Dictionary<int, int?>();
    foreach (var p in new[] { match.Participant1, match.Participant2 })
    {
      if (p?.PlayerId == null)
      {
        continue;
      }

      // Participant 1 takes hand 1 when isHand1Ours is true, and participant 2 takes it when it is
      // false.
      var isMyHand1 = (p == match.Participant1) == isHand1Ours;
      var oldDelta = isMyHand1 ? oldDelta1 : oldDelta2;
      var newDelta = isMyHand1 ? newDelta1 : newDelta2;
      // The key is the participant row id, not the player id, and a null stored delta counts as 0.
      updates[p.Id] = (p.RatingDelta ?? 0) + (newDelta - oldDelta);
    }

    // The call is made even when both slots are empty and the dictionary is empty.
    await _tournamentProvider.UpdateParticipantsRatingDeltaAsync(updates, ct);
  }

  private async Task NotifyFinishedMatchRatingChangeAsync(TournamentModel tournament, TournamentMatchModel match, GameModel game, bool cancelled, CancellationToken ct)
  {
    try
    {
      // Game values are re-ordered so that index 1 always means participant 1, whichever hand that
      // participant held.
      var isHand1Ours = IsParticipant1Hand1(match, game.PlayerHand1?.PlayerId);
      var before1 = isHand1Ours ? game.StartRatingPlayer1 : game.StartRatingPlayer2;
      var delta1 = isHand1Ours ? game.RatingDelta1 : game.RatingDelta2;
      var before2 = isHand1Ours ? game.StartRatingPlayer2 : game.StartRatingPlayer1;
      var delta2 = isHand1Ours ? game.RatingDelta2 : game.RatingDelta1;
      var name1 = ParticipantDisplayName(match.Participant1);
      var name2 = ParticipantDisplayName(match.Participant2);
      // The scores are cast to int for the message text.
      var score1 = (int)(isHand1Ours ? game.Score1 : game.Score2);
      var score2 = (int)(isHand1Ours ? game.Score2 : game.Score1);

      var chat = tournament.Chat;
      if (chat != null && !chat.IsInaccessible)
      {
        var translation = Helper.GetTranslation(CultureInfoHelper.GetCultureInfo(chat.LanguageCode));
        var link = $"<a href=\"{TournamentPageUrl(tournament.Id)}\">{System.Net.WebUtility.HtmlEncode(tournament.Name)}</a>";
        var fmt = cancelled ? translation.Tournament_Game_Cancelled_Chat : translation.Tournament_Score_Corrected_Chat;
        // The format arguments are the link, name 1, score 1, score 2 and name 2, in that order,
        // for both templates.
        var message = string.Format(fmt, link, name1, score1, score2, name2);
        await _botClient.SendMessage(
          chatId: chat.TelegramChatId,
          text: message,
          parseMode: Telegram.Bot.Types.Enums.ParseMode.Html,
          messageThreadId: chat.DefaultTopicId,
          replyMarkup: null,
          linkPreviewOptions: null,
          entities: null,
          disableNotification: false,
          protectContent: false,
          allowPaidBroadcast: false,
          businessConnectionId: null,
          messageEffectId: null,
          replyParameters: null,
          suggestedPostParameters: null,
          directMessagesTopicId: null,
          cancellationToken: ct);
      }

      // Participant 2 gets the mirrored view, with opponent name 1 and scores swapped. If the chat
      // send throws, the catch skips both personal messages.
      NotifyFinishedMatchPlayer(tournament, match.Participant1?.Player, before1, delta1, name2, score1, score2, cancelled, ct);
      NotifyFinishedMatchPlayer(tournament, match.Participant2?.Player, before2, delta2, name1, score2, score1, cancelled, ct);
    }
    catch (Exception ex)
    {
      _logger.LogWarning(ex, "Failed to notify finished-match rating change for tournament {TournamentId} match {MatchId}", tournament.Id, match.Id);
    }
  }

  private static string ParticipantDisplayName(TournamentParticipantModel? p) => p?.Player?.CustomName ?? p?.Player?.Name ?? string.Empty;

  private void NotifyFinishedMatchPlayer(TournamentModel tournament, PlayerModel? player, int before, int delta, string opponentName, int myScore, int oppScore, bool cancelled, CancellationToken ct)
  {
    // Players with no Telegram id, with personal messages off, or marked external or guest get no
    // message.
    if (player?.TelegramUserId == null || !player.IsPMAllowed || player.IsExternalOrGuest)
    {
      return;
    }

    var tr = Helper.GetTranslation(CultureInfoHelper.GetCultureInfo(player, AldenoConfiguration.LanguageCode));
    // For a cancellation the shown rating is the game's start rating and the delta is negated.
    // Example: start 1500 and delta +12 shows 1512 (+12) on a correction and 1500 (−12) on a
    // cancellation.
    var after = cancelled ? before : before + delta;
    var ratingDelta = cancelled ? -delta : delta;
    var playerRating = Helper.FormatPlayerRating(after, ratingDelta, false, false);

    var text = cancelled
      ? string.Format(tr.Tournament_Game_Cancelled_PM, opponentName, myScore, oppScore, System.Net.WebUtility.HtmlEncode(tournament.Name), playerRating)
      : string.Format(tr.Tournament_Score_Corrected_PM, opponentName, System.Net.WebUtility.HtmlEncode(tournament.Name), myScore, oppScore, playerRating);

    // The send is not awaited here.
    _botClient.SafeRespondPersonalMessage(_logger, _dbService, player.TelegramUserId.Value, text, ct);
  }

  /// <summary>
  /// GameId is set only on the in-memory match; nothing here saves it. On failure the error is
  /// logged and GameId stays as it was.
  /// </summary>
  private async Task ConfirmMatchWithRatingAsync(TournamentMatchModel match, long? telegramChatId, CancellationToken ct)
  {
    // Walkovers have no score and never affect ratings; a non-walkover match needs both participants.
    if (match.IsWalkover || match.Participant1 == null || match.Participant2 == null)
    {
      return;
    }

    try
    {
      var hand1 = await _dbService.GetOrCreatePlayerHandAsync(match.Participant1.PlayerId, match.Participant1.HandType, ct);
      var hand2 = await _dbService.GetOrCreatePlayerHandAsync(match.Participant2.PlayerId, match.Participant2.HandType, ct);

      var game = await _ratingSystem.ConfirmTournamentMatchAsync(match, hand1, hand2, telegramChatId);
      match.GameId = game.Id;
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Failed to calculate rating for match {MatchId}", match.Id);
    }
  }
}
