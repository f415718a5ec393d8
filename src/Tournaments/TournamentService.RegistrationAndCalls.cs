/*
 * Posts a tournament's registration announcement to its chat, sends registration or invitation
 * notices to the downstream notification services in the background, calls a match to a table, and
 * sends private summaries to players when a tournament completes. The announcement and
 * notification paths catch and log their failures instead of throwing. Calling a match returns
 * failures as an error value in the result tuple. It saves the match and sends the called
 * notification only after every check has passed.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Configuration;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Notifications;
using ALDENO.Services;
using ALDENO.Types;

namespace ALDENO.Tournaments;

/// <inheritdoc cref="ITournamentService"/>
public partial class TournamentService : ITournamentService
{
    #region Externally-invokable methods

    #region Registration-lifecycle announcements

    /// <inheritdoc/>
    public async Task AnnounceRegistrationOpenAsync(int tournamentId, CancellationToken ct)
    {
        try
        {
            var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
            if (tournament?.ChatId == null || tournament.AnnouncementMessageId != null)
                // Not bound to a chat, or already announced.
                return;

            // Announcing is skipped for a missing chat, and for one already marked inaccessible by
            // an earlier failed send.
            var chat = tournament.Chat;
            if (chat == null || chat.IsInaccessible)
                return;

            // The chat's language code sets the culture for both the announcement text and its
            // keyboard.
            var culture = CultureInfoHelper.GetCultureInfo(chat.LanguageCode);
            var text = BuildAnnouncementText(tournament, culture);
            var keyboard = BuildAnnouncementKeyboard(tournament.Id, culture);

            try
            {
                var message = await _botClient.SendMessage(
                    (ChatId)chat.TelegramChatId,
                    text,
                    parseMode: ParseMode.Html,
                    replyMarkup: keyboard,
                    linkPreviewOptions: LinkPreviewOptions.Disabled,
                    messageThreadId: chat.DefaultTopicId,
                    cancellationToken: ct);

                // Storing the sent message id is what makes the guard at the top return early on
                // later calls, so the announcement is posted only once.
                await _tournamentProvider.SetAnnouncementAsync(tournament.Id, message.MessageId, chat.TelegramChatId, ct);
            }
            catch (ApiRequestException ex) when (ex.IsChatNotFound())
            {
                // A chat-not-found error marks the chat inaccessible, so later announcements stop
                // early instead of trying the send again. Other API errors reach the outer
                // handler.
                await _chatService.SetChatInaccessibleAsync(chat.TelegramChatId, true);
            }
        }
        catch (Exception e)
        {
            // Every exception here is logged and not rethrown, cancellation included, so the
            // caller never sees a failure.
            _logger.LogWarning(
                e,
                "Failed to post registration announcement for tournament {TournamentId}",
                tournamentId);
        }
    }

    #endregion

    #region Creation/registration notifications

    /// <inheritdoc/>
    private void FireTournamentRegistrationNotifications(
        int tournamentId,
        int participantId,
        int playerId,
        TournamentNotificationKind kind)
    {
        // The task is discarded, so the caller does not wait for it. The calls use
        // CancellationToken.None, so the caller's cancellation does not stop them.
        _ = Task.Run(async () =>
        {
            try
            {
                // Each service gets one call: an invitation notice for Invited, and a registration
                // notice for any other kind.
                var tasks = _downstreamNotificationServices.Select(service =>
                    kind == TournamentNotificationKind.Invited
                        ? service.NotifyTournamentInvitedAsync(tournamentId, participantId, playerId, CancellationToken.None)
                        : service.NotifyTournamentRegisteredAsync(tournamentId, participantId, playerId, CancellationToken.None));
                // If any service fails, the awaited exception is logged once below, after all the
                // tasks have finished.
                await Task.WhenAll(tasks);
            }
            catch (Exception e)
            {
                _logger.LogError(
                    e,
                    "Error sending tournament registration notifications (fire-and-forget)");
            }
        });
    }

    #endregion

    #region Match management

    /// <inheritdoc/>
    public async Task<(TournamentMatchModel? match, TournamentServiceError? error, byte? replacedOnTable)> CallMatchAsync(
        int tournamentId,
        int matchId,
        int requesterId,
        byte? tableNumber,
        CancellationToken ct = default)
    {
        // Checks run in order: the tournament exists, the requester may manage it, then it is
        // Active. The first check that fails decides the error.
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
            return (null, TournamentServiceError.TournamentNotFound, null);
        if (!CanManage(tournament, requesterId, isAdmin: false))
            return (null, TournamentServiceError.Forbidden, null);
        if (tournament.Status != TournamentStatus.Active)
            return (null, TournamentServiceError.TournamentNotActive, null);

        var match = await _tournamentProvider.GetMatchAsync(matchId, ct);
        if (match == null || match.TournamentId != tournamentId)
            return (null, TournamentServiceError.MatchNotFound, null);
        // A match that is already Called may be called again; each call raises CallAttempts.
        if (match.Status != TournamentMatchStatus.Scheduled && match.Status != TournamentMatchStatus.Called)
            return (null, TournamentServiceError.InvalidMatchStatus, null);
        if (match.Participant1Id == null || match.Participant2Id == null)
            return (null, TournamentServiceError.MatchNotReady, null);

        // An explicit table overrides the stored one. For example, with a null argument and a
        // stored table 3, the match is called to table 3.
        var resolvedTable = tableNumber ?? match.TableNumber;
        if (resolvedTable == null)
            return (null, TournamentServiceError.TableNumberRequired, null);

        if (!IsTableWithinCapacity(tournament, resolvedTable.Value))
            return (null, TournamentServiceError.TableNumberOutOfRange, null);

        var matches = await _tournamentProvider.GetMatchesAsync(tournamentId, ct);
        var otherMatches = matches
            .Where(m => m.Id != matchId)
            .ToList();

        // The occupancy check is skipped when the match already sits at that table. If a match at
        // table 2 is called to table 5 and another match occupies 5, the result is (null,
        // TableOccupied, 5).
        if (!(match.TableNumber == resolvedTable.Value) && IsTableOccupied(otherMatches, resolvedTable.Value))
            return (null, TournamentServiceError.TableOccupied, resolvedTable.Value);

        if (AreParticipantsBusy(otherMatches, match))
            return (null, TournamentServiceError.ParticipantBusy, null);

        // The match is changed only after all checks pass, so a rejected call leaves it unchanged.
        match.TableNumber = resolvedTable.Value;
        match.CalledAt = _timeProvider.GetUtcNow().UtcDateTime;
        match.Status = TournamentMatchStatus.Called;
        match.CallAttempts++;

        match = await _tournamentProvider.UpdateMatchAsync(match, ct);
        // The notification gets the match as returned by the update.
        NotifyMatchCalled(tournament, match);
        return (match, null, null);
    }

    #endregion

    #endregion

    #region Completion PM summaries

    private void SendCompletionPmSummaries(
        TournamentModel tournament,
        IDictionary<int, TournamentStandingEntry> standingsByPlayer,
        List<GameModel> games,
        CancellationToken ct)
    {
        // Only games with both hands set count as confirmed; other games are ignored.
        var confirmedGames = games.Where(g => g.PlayerHand1 != null && g.PlayerHand2 != null).ToList();
        // The combined hand list gives each player's hand and is also passed to the message
        // generator to render each game.
        var allHands = confirmedGames
            .Select(g => g.PlayerHand1)
            .Union(confirmedGames.Select(g => g.PlayerHand2))
            .DistinctBy(h => h.Id)
            .ToList();

        // Removed participants get no summary.
        foreach (var participant in tournament.Participants.Where(p => !p.RemovedAt.HasValue))
        {
            var playerGames = confirmedGames.Where(g =>
                g.PlayerHand1.PlayerId == participant.PlayerId || g.PlayerHand2.PlayerId == participant.PlayerId).ToList();
            // A participant is skipped if they have no confirmed game, if their hand does not
            // allow private messages, or if it has no Telegram user id.
            if (playerGames.Count == 0)
                continue;

            var hand = allHands.FirstOrDefault(h => h.PlayerId == participant.PlayerId);
            if (hand is not { IsPMAllowed: true })
                continue;

            if (hand.TelegramUserId == null)
                continue;

            var culture = CultureInfoHelper.GetCultureInfo(hand, AldenoConfiguration.LanguageCode);
            var translation = Helper.GetTranslation(culture);

            var resultLines = string.Concat(playerGames.Select(g =>
                _gameMessageGenerator.NewConfirmedGameShort(g, culture, allHands)));

            // A player missing from the standings is shown with place 0.
            var place = standingsByPlayer.TryGetValue(participant.PlayerId, out var standing) ? standing.Place : 0;

            // The template's arguments are, in order: the HTML-encoded tournament name, the
            // tournament page URL, the place, and the concatenated game lines.
            var message = string.Format(
                translation.Tournament_Completed_PM,
                System.Net.WebUtility.HtmlEncode(tournament.Name),
                TournamentPageUrl(tournament.Id),
                place,
                resultLines);

            ALDENO.Extensions.BotClientExtensions.SafeRespondPersonalMessage(
                _botClient,
                _logger,
                _dbService,
                hand.TelegramUserId.Value,
                message,
                ct);
        }
    }

    #endregion
}
