/*
 * Lets a chat admin undo recorded game results by replying to a bot message: the admin can pick
 * single games, revert all of them, or revert a whole imported tournament. AskRevertAsync checks
 * the request, sends a private ephemeral prompt with buttons and saves a DiscardCommandData dialog
 * under that prompt's message ids. The callback handlers load the dialog again, accept only the
 * user who started it, complete the dialog and delete the prompt. They then revert games one at a
 * time through RevertGameAsync, which notifies both sides. Side effects such as message edits,
 * deletions and notifications are queued with AddDeferred rather than awaited inline, and a
 * per-player summary is posted in the chat.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.PushNotifications;
using ALDENO.Translations;
using ALDENO.Types;
using ALDENO.Dialogs;
using ALDENO.Services;
using ALDENO.Services.Abstractions;

namespace ALDENO.Actions;

public class RevertAction(
    Microsoft.Extensions.Logging.ILogger<RevertAction> logger,
    IExternalTournamentRepository externalTournamentRepository,
    ITelegramBotClient telegramBotClient,
    IGameRepository gameRepository,
    IChatService chatService,
    Dialog dialog,
    CustomTitle customTitle,
    Discarder discarder,
    IFcmNotificationService _fcmNotificationService,
    IEphemeralMessenger _ephemeral,
    IDbService database,
    ALDENO.Core.BotSettings botSettings)
    : ActionsBase(logger, database, botSettings), IRevertAction
{
    /// <summary>
    /// Callback action names handed to the discarder when it builds the keyboards.
    /// REVERT_TOURNAMENT is passed only when a tournament is involved, so the tournament button
    /// appears only then.
    /// </summary>
    public const string SELECT_GAME = "SelectGameRevert";
    public const string REVERT_CONFIRMED = "RevertConfirmed";
    public const string REVERT_ALL = "RevertAll";
    public const string REVERT_TOURNAMENT = "RevertTournament";

    public async Task AskRevertAsync(Message message, PlayerModel player, CancellationToken cancellationToken)
    {
        var chatLanguage = await chatService.GetChatLanguage(message.Chat.Id);

        // The admin's command message is removed only when removal is allowed, and the removal is
        // queued rather than awaited.
        if (IsRemoveCommandAllowed())
        {
            AddDeferred(telegramBotClient.TryRemoveMessage(logger, message, cancellationToken));
        }

        var translation = Translation(CultureInfoHelper.GetCultureInfo(player, chatLanguage));

        // A non-null string is the failure text, and a null result means every check passed. The
        // failure text is sent ephemerally and the flow stops.
        var validationResult = await ParamValidationFailedAsync(player, message, telegramBotClient.BotId, translation);
        if (validationResult != null)
        {
            await _ephemeral.SendAsync(message, validationResult, EphemeralFallback.VisibleWithNotice, cancellationToken);
            return;
        }

        // The null-forgiving operator holds because validation already rejected a missing reply or
        // a reply not sent by this bot.
        var gamesMessage = message.GetReplyToMessage()!;

        // Only games still live are offered; games with DiscardedById set are left out.
        var games = (await gameRepository.GetAllGamesAsync(gamesMessage.GetTelegramIds()))
            .Where(g => !g.DiscardedById.HasValue);

        // When the replied message has no live games, the same ids are tried as an imported
        // tournament's message.
        if (!games.Any())
        {
            var tournament = await externalTournamentRepository.GetExternalTournamentByTelegramIdsAsync(gamesMessage.GetTelegramIds());
            if (tournament != null)
            {
                var tournamentGames = await externalTournamentRepository.GetExternalTournamentGamesAsync(tournament.Id);
                // All returns true on an empty list, so a tournament with no games also gets the
                // "no games to revert" reply.
                if (tournamentGames.All(g => g.IsDiscarded()))
                {
                    await _ephemeral.SendAsync(message, translation.Revert_no_games_to_revert, EphemeralFallback.VisibleWithNotice, cancellationToken);
                    return;
                }
                // Games stays empty because only the tournament button is offered. OriginalIds
                // keeps the replied message's ids so later steps can find the source message.
                var tournamentDiscardingDialog = new DiscardCommandData
                {
                    Games = new Dictionary<int, (string Message, bool IsChecked)>(),
                    InitiatorId = player.TelegramUserId!.Value,
                    OriginalIds = gamesMessage.GetTelegramIds(),
                    ExternalTournamentId = tournament.Id
                };
                var (tournamentText, tournamentKeyboard) = discarder.GenerateTournamentOnlyMessage(
                    player, translation, REVERT_TOURNAMENT, tournament.Name);
                var tournamentResult = await _ephemeral.SendAsync(
                    message,
                    tournamentText,
                    EphemeralFallback.VisibleWithNotice,
                    cancellationToken,
                    player.TelegramUserId,
                    replyMarkup: tournamentKeyboard);
                // The dialog is keyed by the prompt message's ids, so it is saved only when the
                // ephemeral send produced a message.
                if (tournamentResult.Message != null)
                {
                    var tournamentIds = tournamentResult.Message.GetTelegramIds();
                    await dialog.UpdateAsync(tournamentIds, tournamentIds.MessageId, tournamentDiscardingDialog, player.Id);
                }
                return;
            }
            await _ephemeral.SendAsync(message, translation.Revert_no_games_to_revert, EphemeralFallback.VisibleWithNotice, cancellationToken);
            return;
        }

        // The discarder builds the dialog, which includes the Games dictionary of checkable
        // entries later read back when the admin confirms.
        var discardingDialog = discarder.CreateDiscardingDialog(games, player, translation, gamesMessage);

        // The tournament id comes from the first game that has one. Only that tournament is
        // offered, even if the games belong to several.
        var tournamentId = games.FirstOrDefault(g => g.ExternalTournamentId.HasValue)?.ExternalTournamentId;
        discardingDialog.ExternalTournamentId = tournamentId;

        string? tournamentName = null;
        if (tournamentId.HasValue)
        {
            tournamentName = (await externalTournamentRepository.GetExternalTournamentAsync(tournamentId.Value))?.Name;
        }

        var (text, keyboard) = discarder.GenerateSelectMessage(discardingDialog,
            player,
            SELECT_GAME,
            REVERT_CONFIRMED,
            REVERT_ALL,
            translation,
            tournamentId.HasValue ? REVERT_TOURNAMENT : null,
            tournamentName);

        var result = await _ephemeral.SendAsync(
            message,
            text,
            EphemeralFallback.VisibleWithNotice,
            cancellationToken,
            player.TelegramUserId,
            replyMarkup: keyboard);
        if (result.Message == null)
            return;

        var ids = result.Message.GetTelegramIds();
        await dialog.UpdateAsync(ids, ids.MessageId, discardingDialog, player.Id);
    }

    public async Task SelectGameAsync(
        CallbackQuery callbackQuery,
        PlayerModel player,
        CancellationToken cancellationToken)
    {
        // The callback's Message is assumed present. A button press on an inaccessible message
        // would throw here.
        var chatLanguage = await chatService.GetChatLanguage(callbackQuery.Message!.Chat.Id);
        var translation = Translation(CultureInfoHelper.GetCultureInfo(player, chatLanguage));
        var ids = callbackQuery.Message!.GetTelegramIds();

        var cmd = await dialog.LoadCommandAsync(ids, player.Id);
        // A soft cast is used here: if the stored command is of another type, discardingDialog is
        // null and the tournament button is dropped from the rebuilt keyboard.
        var discardingDialog = cmd as DiscardCommandData;

        string? tournamentName = null;
        if (discardingDialog?.ExternalTournamentId != null)
        {
            tournamentName = (await externalTournamentRepository.GetExternalTournamentAsync(discardingDialog.ExternalTournamentId.Value))?.Name;
        }

        // The discarder toggles the pressed game and redraws the keyboard. The same action names
        // are passed so the redrawn buttons match the first prompt.
        await discarder.SelectGameAsync(telegramBotClient,
            callbackQuery,
            player,
            translation,
            SELECT_GAME,
            REVERT_CONFIRMED,
            REVERT_ALL,
            cancellationToken,
            discardingDialog?.ExternalTournamentId != null ? REVERT_TOURNAMENT : null,
            tournamentName
            );
    }

    /// <summary>
    /// "Revert selected" and "revert all" share one routine. The flag only decides where the game
    /// ids come from.
    /// </summary>
    public async Task RevertSelectedAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        await RevertSelectedAsync(callbackQuery, player, false, cancellationToken);
    }

    public async Task RevertAllAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        await RevertSelectedAsync(callbackQuery, player, true, cancellationToken);
    }

    private async Task RevertSelectedAsync(
        CallbackQuery callbackQuery,
        PlayerModel player,
        bool revertAll,
        CancellationToken cancellationToken)
    {
        var fromId = callbackQuery.From.Id;
        var message = callbackQuery.Message!;
        var ids = message.GetTelegramIds();

        var chatLanguage = await chatService.GetChatLanguage(ids.ChatId);
        var translation = Translation(CultureInfoHelper.GetCultureInfo(player, chatLanguage));

        var abstractDialog = await dialog.LoadCommandAsync(ids, player.Id);
        // This is a hard cast: a stored command of another type throws InvalidCastException, while
        // null passes through to the check below.
        var discardingDialog = (DiscardCommandData)abstractDialog;
        // Only the user recorded as InitiatorId may confirm. Anyone else gets an alert and the
        // dialog stays open.
        if (discardingDialog == null || fromId != discardingDialog.InitiatorId)
        {
            logger.LogWarning($"Unexpected user for reverting dialog {ids}: {fromId}.");
            AddDeferred(telegramBotClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, translation.Dialog_wrong_user, true, cancellationToken: cancellationToken));

            return;
        }

        // With revertAll the games are read again from the repository by OriginalIds, and
        // discarded ones are skipped. Otherwise the checked entries of the dialog are used; for
        // example, Games {5:(…,true), 7:(…,false)} gives [5]. The sequence is re-enumerated by
        // Any, Count and foreach.
        var selectedGames = revertAll
            ? (await gameRepository.GetAllGamesAsync(discardingDialog.OriginalIds))
                .Where(g => !g.IsDiscarded())
                .Select(g => g.Id)
            : discardingDialog.Games.Where(g => g.Value.IsChecked).Select(g => g.Key);

        // The acceptance alert is shown only when something is selected. With nothing selected,
        // the dialog is still completed and the prompt deleted below, but nothing is reverted.
        if (selectedGames.Any())
        {
            AddDeferred(telegramBotClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, translation.Discard_accepted, true, cancellationToken: cancellationToken));
        }

        await dialog.CompleteAsync(ids, ids.MessageId, discardingDialog, player.Id);
        // ReceiverUserId, when present, names the recipient of the ephemeral prompt. Otherwise the
        // user who pressed the button is used.
        AddDeferred(_ephemeral.DeleteAsync(
            ids.ChatId,
            ids.MessageId,
            ids.ReceiverUserId ?? fromId,
            ids.EphemeralMessageId,
            cancellationToken));

        if (selectedGames.Any())
        {
            // The capacity is an upper bound. Games for which RevertGameAsync returns null are
            // skipped and do not appear in the summary.
            var games = new List<GameModel>(selectedGames.Count());
            foreach (var gameId in selectedGames)
            {
                var revertedGame = await RevertGameAsync(gameId, player.Id, cancellationToken);
                if (revertedGame != null)
                {
                    games.Add(revertedGame);
                }
            }
            // The original games message is refreshed after the reverts, in the chat's language.
            AddDeferred(discarder.UpdateGamesMessageAsync(telegramBotClient, discardingDialog.OriginalIds, chatLanguage, cancellationToken));
            await SendRevertResultsMessageAsync(translation, message, discardingDialog, games, player, cancellationToken);
        }
    }

    internal async Task SendRevertResultsMessageAsync(
        TranslationBase translation,
        Message message,
        DiscardCommandData discardingDialog,
        List<GameModel> games,
        PlayerModel initiator,
        CancellationToken cancellationToken,
        TelegramIds? overrideResponseIds = null)
    {
        var revertResult = string.Format(translation.Revert_OK_Header, initiator.ToUserLink());

        // Both sides of every reverted game are collected and merged by hand Id, so a hand that
        // played several reverted games is listed once. External and guest hands are left out.
        var handsToUpdate = games
            .Select(g => g.PlayerHand1)
            .Union(games.Select(g => g.PlayerHand2))
            .DistinctBy(h => h.Id)
            .Where(h => !h.IsExternalOrGuest);

        foreach (var h in handsToUpdate)
        {
            // The hand's deltas are summed across both positions. Example: +12 as hand 1 in one
            // game and -5 as hand 2 in another gives 7, and the summary shows the reverted change
            // as -7.
            var ratingDelta =
                games.Where(g => g.PlayerHand1Id == h.Id).Sum(g => g.RatingDelta1) +
                games.Where(g => g.PlayerHand2Id == h.Id).Sum(g => g.RatingDelta2);

            revertResult += string.Format(translation.Revert_OK_Template, h.ToHistoryLink(BotName), h.FormatPlayerRating(-ratingDelta));

            // Each listed hand gets a queued custom title refresh in the chat where the command
            // came from.
            AddDeferred(customTitle.UpdateCustomTitleAsync(message.Chat.Id, h.PlayerId, cancellationToken));
        }

        // The tournament flow passes the tournament's own message ids so the summary is posted
        // there. Otherwise it replies to the original games message.
        await telegramBotClient.RespondInChat(overrideResponseIds ?? discardingDialog.OriginalIds, revertResult, cancellationToken: cancellationToken);
    }

    public async Task<GameModel?> RevertGameAsync(int gameId, int userId, CancellationToken cancellationToken)
    {
        // A null result means the repository did not revert the game. No messages or pushes are
        // sent in that case.
        var result = await gameRepository.RevertGameAsync(gameId, userId);

        if (result == null)
        {
            return null;
        }

        // Each side is addressed in its own culture; a null chat language leaves the choice to the
        // player's settings.
        var translationLang = CultureInfoHelper.GetCultureInfo(result.PlayerHand1, null);

        var translation = Translation(translationLang);

        var body = string.Format(
            translation.Revert_PM_results_discarded,
            result.PlayerHand1.ToHistoryLink(BotName),
            result.PlayerHand2.ToHistoryLink(BotName),
            result.Score1,
            result.Score2,
            result.PlayerHand1.FormatPlayerRating(-result.RatingDelta1));
        // A personal Telegram message needs a Telegram user id. The push notification below is
        // queued either way.
        if (result.PlayerHand1.TelegramUserId.HasValue)
        {
            AddDeferred(SafeRespondPersonalMessage(telegramBotClient, result.PlayerHand1, body, cancellationToken));
        }
        // The push text passes true to FormatPlayerRating, so its rating line may be formatted
        // differently from the Telegram body.
        var pushText1 = string.Format(
            translation.Push_GameReverted_Text,
            result.PlayerHand1.GetDisplayNameRTL(),
            result.PlayerHand2.GetDisplayNameRTL(),
            result.Score1,
            result.Score2,
            result.PlayerHand1.FormatPlayerRating(-result.RatingDelta1, true));
        AddDeferred(_fcmNotificationService.SendRevertGameNotificationAsync(result.PlayerHand1.Player, result, translation.Push_GameReverted_Title, pushText1, cancellationToken));

        // The same steps repeat for hand 2, using its own culture and RatingDelta2.
        translationLang = CultureInfoHelper.GetCultureInfo(result.PlayerHand2, null);

        translation = Translation(translationLang);
        body = string.Format(
            translation.Revert_PM_results_discarded,
            result.PlayerHand1.ToHistoryLink(BotName),
            result.PlayerHand2.ToHistoryLink(BotName),
            result.Score1,
            result.Score2,
            result.PlayerHand2.FormatPlayerRating(-result.RatingDelta2));
        if (result.PlayerHand2.TelegramUserId.HasValue)
        {
            AddDeferred(SafeRespondPersonalMessage(telegramBotClient, result.PlayerHand2, body, cancellationToken));
        }
        var pushText2 = string.Format(
            translation.Push_GameReverted_Text,
            result.PlayerHand1.GetDisplayNameRTL(),
            result.PlayerHand2.GetDisplayNameRTL(),
            result.Score1,
            result.Score2,
            result.PlayerHand2.FormatPlayerRating(-result.RatingDelta2, true));
        AddDeferred(_fcmNotificationService.SendRevertGameNotificationAsync(result.PlayerHand2.Player, result, translation.Push_GameReverted_Title, pushText2, cancellationToken));

        return result;
    }

    public async Task RevertExternalTournamentAsync(
        CallbackQuery callbackQuery,
        PlayerModel player,
        CancellationToken cancellationToken)
    {
        var fromId = callbackQuery.From.Id;
        var message = callbackQuery.Message!;
        var ids = message.GetTelegramIds();

        var chatLanguage = await chatService.GetChatLanguage(ids.ChatId);
        var translation = Translation(CultureInfoHelper.GetCultureInfo(player, chatLanguage));

        var abstractDialog = await dialog.LoadCommandAsync(ids, player.Id);
        var discardingDialog = (DiscardCommandData)abstractDialog;
        if (discardingDialog == null || fromId != discardingDialog.InitiatorId)
        {
            logger.LogWarning($"Unexpected user for reverting tournament dialog {ids}: {fromId}.");
            AddDeferred(telegramBotClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, translation.Dialog_wrong_user, true, cancellationToken: cancellationToken));

            return;
        }

        // The pattern unwraps the nullable id. A dialog without a tournament is logged and ignored
        // without answering the callback.
        if (discardingDialog.ExternalTournamentId is not int tournamentId)
        {
            logger.LogWarning($"RevertExternalTournamentAsync called but ExternalTournamentId is null for dialog {ids}.");
            return;
        }

        var tournament = await externalTournamentRepository.GetExternalTournamentAsync(tournamentId);
        if (tournament == null)
        {
            logger.LogWarning($"Tournament {tournamentId} not found.");
            return;
        }

        // The age is measured from the tournament's ImportDate. Super admins skip this limit.
        if (DateTime.UtcNow - tournament.ImportDate > TimeSpan.FromDays(_botSettings.Configuration.RevertTimeoutDays) && !IsSuperAdmin(player))
        {
            AddDeferred(telegramBotClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, string.Format(Translation(null).Revert_timeout, _botSettings.Configuration.RevertTimeoutDays), true, cancellationToken: cancellationToken));
            return;
        }

        // The request is accepted, the dialog is completed and the prompt is deleted before any
        // game is reverted.
        AddDeferred(telegramBotClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, translation.Discard_accepted, true, cancellationToken: cancellationToken));
        await dialog.CompleteAsync(ids, ids.MessageId, discardingDialog, player.Id);
        AddDeferred(_ephemeral.DeleteAsync(
            ids.ChatId,
            ids.MessageId,
            ids.ReceiverUserId ?? fromId,
            ids.EphemeralMessageId,
            cancellationToken));

        // Every tournament game is loaded. Only those not yet discarded are reverted, one at a
        // time, through the same per-game routine that sends the notifications.
        var allTournamentGames = await externalTournamentRepository.GetExternalTournamentGamesAsync(tournamentId);
        var selectedGames = allTournamentGames.Where(g => !g.IsDiscarded()).Select(g => g.Id).ToList();
        var games = new List<GameModel>(selectedGames.Count);
        foreach (var gameId in selectedGames)
        {
            var revertedGame = await RevertGameAsync(gameId, player.Id, cancellationToken);
            if (revertedGame != null)
            {
                games.Add(revertedGame);
            }
        }

        // Grouping by chat, topic and message id keeps one game per posted message, so each games
        // message is removed once.
        foreach (var messageGroup in allTournamentGames.Where(g => g.TelegramMessageId != null).GroupBy(g => (g.ChatId, g.TelegramTopicId, g.TelegramMessageId)).Select(g => g.First()).ToList())
        {
            if (messageGroup.Chat != null && messageGroup.TelegramMessageId != null)
            {
                AddDeferred(telegramBotClient.TryRemoveMessage(
                    logger,
                    messageGroup.Chat.TelegramChatId,
                    messageGroup.TelegramMessageId.Value,
                    cancellationToken));
            }
        }

        // The tournament record is reverted only after its games are processed.
        await externalTournamentRepository.RevertExternalTournamentAsync(tournamentId, player.Id);

        // The tournament's announcement message is rewritten in the importer's language. It names
        // the importer, the tournament and the admin who reverted it.
        if (tournament.TelegramIds.HasValue)
        {
            var authorTranslation = Translation(CultureInfoHelper.GetCultureInfo(tournament.ImportedBy, null));
            var resultHeaderText = string.Format(
                authorTranslation.Revert_tournament_reverted_header,
                tournament.ImportedBy.ToUserLink(),
                tournament.Name,
                player.ToUserLink(),
                tournament.Link!);
            AddDeferred(telegramBotClient.SafeEditMessageText(
                logger,
                tournament.TelegramIds.Value.ChatId,
                tournament.TelegramIds.Value.MessageId!.Value,
                resultHeaderText,
                Telegram.Bot.Types.Enums.ParseMode.Html,
                linkPreviewOptions: LinkPreviewOptions.Disabled,
                cancellationToken: cancellationToken));
        }

        await SendRevertResultsMessageAsync(translation, message, discardingDialog, games, player, cancellationToken, overrideResponseIds: tournament.TelegramIds);
    }

    /// <summary>
    /// The checks run in order: not a private chat, the caller is a chat admin or super admin, the
    /// command is a reply to this bot, and the replied message is within the timeout. The first
    /// failure's text is returned.
    /// </summary>
    private async Task<string?> ParamValidationFailedAsync(PlayerModel from, Message message, long? botId, TranslationBase translation)
    {
        if (message.Chat.Type == Telegram.Bot.Types.Enums.ChatType.Private)
        {
            return translation.Not_PM_command;
        }

        if (!await chatService.IsChatAdminAsync(from.Id, message.Chat.Id) && !IsSuperAdmin(from))
        {
            return translation.Not_allowed_user;
        }

        var replyToMessage = message?.GetReplyToMessage();

        // The reply must come from this bot, because the games are looked up by that message's
        // ids.
        if (replyToMessage == null || replyToMessage.From.Id != botId)
        {
            return translation.Revert_unable_to_recognize_game;
        }

        // The age is taken from the replied message's date. Example: with RevertTimeoutDays 7, a
        // message 8 days old is refused unless the caller is a super admin.
        if (DateTime.UtcNow - replyToMessage.Date > TimeSpan.FromDays(_botSettings.Configuration.RevertTimeoutDays) && !IsSuperAdmin(from))
        {
            return string.Format(Translation(null).Revert_timeout, _botSettings.Configuration.RevertTimeoutDays);
        }

        return null;

    }
}
