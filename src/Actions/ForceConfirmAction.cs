/*
 * Lets a super admin force-confirm every pending game in a batch message by replying to the bot's
 * batch message with a command. AskForceConfirmAsync checks the sender, stores a
 * ForceConfirmCommandData through the dialog and posts a Yes/No inline keyboard whose callback
 * data are the two constants below. The Yes button leads to ForceConfirmAsync, which confirms the
 * pending games through the rating calculator, notifies players, congratulates newly qualified
 * ones, refreshes custom titles and redraws the batch message. The No button leads to
 * DiscardConfirmationAsync, which only removes the prompt and closes the dialog. Most Telegram
 * side effects are queued with AddDeferred rather than awaited inline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Configuration;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.DataProviders.Models.Comparers;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.RatingSystems;
using ALDENO.Services;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Actions;

public class ForceConfirmAction(
    ILogger<ForceConfirmAction> logger,
    ITelegramBotClient botClient,
    IGameRepository gameRepo,
    IChatService chatService,
    CustomTitle customTitle,
    GameMessageGenerator gameMessageGen,
    Dialog dialog,
    IRatingCalculator ratingCalculator,
    IDbService database,
    BotSettings botSettings)
    : ActionsBase(logger, database, botSettings)
{
    /// <summary>
    /// Callback data of the Yes and No buttons; whatever routes callback queries to this class must
    /// compare against these exact strings.
    /// </summary>
    public const string FORCE_CONFIRMED = "ForceConfirmed";
    public const string FORCE_DISCARDED = "ForceDiscarded";

    public async Task AskForceConfirmAsync(Message message, PlayerModel player, CancellationToken cancellationToken)
    {
        string chatLanguage = await chatService.GetChatLanguage(message.Chat.Id);

        if (IsRemoveCommandAllowed())
        {
            // Scheduled before validation, so the admin's command message is removed even when it
            // is rejected.
            AddDeferred(botClient.TryRemoveMessage(logger, message, cancellationToken));
        }

        TranslationBase translation = Translation(player.GetCultureInfo(chatLanguage));
        // Fails when the sender is not a super admin or the command is not a reply to a message
        // from this bot.
        if (ParamValidationFailed(player, message, botClient.BotId, translation, out string? errorText))
        {
            await botClient.RespondInChat(message, errorText, null, cancellationToken);
            return;
        }

        // The ids of the batch message the admin replied to. Validation above guarantees that the
        // reply exists.
        TelegramIds ids = message!.GetReplyToMessage().GetTelegramIds();
        User user = message.From!;

        // InitiatorId is checked later so that only the person who issued the command can press
        // Yes or No.
        var data = new ForceConfirmCommandData
        {
            Command = message.Text,
            DialogRespondId = message.Id,
            InitiatorId = user.Id,
            OriginalIds = ids
        };

        var markup = new InlineKeyboardMarkup(new List<InlineKeyboardButton>
        {
            new InlineKeyboardButton(translation.ButtonYes) { CallbackData = FORCE_CONFIRMED },
            new InlineKeyboardButton(translation.ButtonNo) { CallbackData = FORCE_DISCARDED },
        });
        // The prompt replies to the batch message, not to the command, which may already be
        // scheduled for removal.
        Message response = await botClient.RespondInChat(
            message.GetReplyToMessage(),
            translation.ForceConfirm_ask_confirmation,
            markup,
            cancellationToken);

        // Stores the command data together with the prompt's message id so the button handlers can
        // load it again.
        await dialog.UpdateAsync(ids, response.Id, data, player.Id);
    }

    public async Task ForceConfirmAsync(
        CallbackQuery callbackQuery,
        PlayerModel admin,
        CancellationToken cancellationToken)
    {
        long fromId = callbackQuery.From.Id;
        Message message = callbackQuery.Message!;
        TelegramIds ids = message.GetTelegramIds();
        string chatLanguage = await chatService.GetChatLanguage(ids.ChatId);
        TranslationBase translation = Translation(admin.GetCultureInfo(chatLanguage));

        // The type pattern also rejects a null result, so a missing or foreign dialog only logs a
        // warning.
        AbstractCommandModel command = await dialog.LoadCommandAsync(ids, admin.Id);
        if (command is not ForceConfirmCommandData data)
        {
            logger.LogWarning("Unable to locate force confirm dialog: {ids}", ids);
            return;
        }

        // Clicks from anyone other than the initiator are ignored without answering the callback
        // query.
        if (fromId != data.InitiatorId)
        {
            logger.LogWarning("Unexpected confirming person: {fromId}.", fromId);
            return;
        }

        AddDeferred(botClient.SafeAnswerCallbackQuery(
            logger,
            callbackQuery.Id,
            translation.Confirmation_accepted,
            cancellationToken: cancellationToken));

        // Incomplete data stops processing after the callback is answered, and the dialog is left
        // uncompleted.
        if (!data.IsFull())
        {
            logger.LogWarning("Unexpected broadcasting end.");
            return;
        }

        // The dialog is completed before any game is touched, so a later failure in the loop does
        // not leave it open.
        await dialog.CompleteAsync(ids, message.Id, data, admin.Id);

        AddDeferred(botClient.TryRemoveMessage(logger, message, cancellationToken));

        // These LINQ queries are deferred. The repository is awaited once, but the filters run
        // again each time a query is enumerated.
        IEnumerable<GameModel> games = (await gameRepo.GetAllGamesAsync(data.OriginalIds))
            .Where(g => !g.IsConfirmed() && !g.IsDiscarded());

        // Union already removes duplicates by default equality. Distinct with the id comparer also
        // merges separate instances of the same hand, so a player in three games appears once.
        IEnumerable<HandModel> players = games
            .Select(g => g.PlayerHand1)
            .Union(games.Select(g => g.PlayerHand2))
            .Distinct(new HandModelIdComparer());

        // Records who was unqualified before confirmation. Because the query is lazy, it is
        // evaluated only in the loop below, against the hand objects from the initial load.
        IEnumerable<HandModel> unqualified = players
            .Where(p => !p.IsRated && p.QualificationPoints < AldenoConfiguration.EloQualificationPoints);

        foreach (GameModel game in games)
        {
            // A game with a hand that lacks a Telegram id is skipped entirely. It stays
            // unconfirmed, and the chat is told who is missing.
            if (DetectAndProcessNoTelegramIdUsers(game, translation, cancellationToken))
            {
                continue;
            }

            SendForceConfirmPmNotification(game, admin, translation, cancellationToken);
            // Notification is queued before confirmation, so players are told even if confirmation
            // then throws.
            GameModel newGame = await ConfirmAndRecalculateRatingAsync(game, ids);

            string messageText = gameMessageGen.NewConfirmedGame(newGame, newGame.GetCultureInfo(chatLanguage));

            AddDeferred(SafeRespondPersonalMessage(botClient, newGame.PlayerHand1, messageText, cancellationToken));
            AddDeferred(SafeRespondPersonalMessage(botClient, newGame.PlayerHand2, messageText, cancellationToken));
        }

        foreach (HandModel player in unqualified)
        {
            // Reloads the hand because confirmation changes qualification points. For example,
            // with a threshold of 10, a player at 9 who reaches 11 is congratulated.
            HandModel unqualifiedPlayer = await _database.GetHandAsync(player.Id);
            if (unqualifiedPlayer.QualificationPoints >= AldenoConfiguration.EloQualificationPoints)
            {
                SendQualificationCongrats(ids.ChatId, ids.TopicId, unqualifiedPlayer, chatLanguage, cancellationToken);
            }
        }

        // Titles are refreshed for every player of the pending games, including those in games
        // skipped above.
        foreach (HandModel player in players)
        {
            AddDeferred(customTitle.UpdateCustomTitleAsync(message.Chat.Id, player.PlayerId, cancellationToken));
        }

        // Reloaded without the pending filter, so the redrawn batch message shows the newly
        // confirmed games as well.
        games = await gameRepo.GetAllGamesAsync(data.OriginalIds);
        string confirmationText = gameMessageGen.Confirmation(games, chatLanguage, out InlineKeyboardMarkup? markup);
        AddDeferred(botClient.SafeEditMessageText(
            logger,
            data.OriginalIds.ChatId,
            data.OriginalIds.MessageId!.Value,
            confirmationText,
            ParseMode.Html,
            linkPreviewOptions: LinkPreviewOptions.Disabled,
            replyMarkup: markup,
            cancellationToken: cancellationToken));

        // Announces in the batch message's chat which admin forced the confirmation.
        await botClient.RespondInChat(
            data.OriginalIds,
            string.Format(translation.ForceConfirm_games_were_forcibly_confirmed, admin.ToUserLink()),
            null,
            cancellationToken);
    }

    private void SendQualificationCongrats(
        long chatId,
        int? topicId,
        HandModel player,
        string chatLanguage,
        CancellationToken cancellationToken)
    {
        string text = gameMessageGen.QualificationCongrats(player, chatLanguage);
        AddDeferred(botClient.RespondInChat(chatId, topicId, text, null, cancellationToken));
    }

    /// <summary>
    /// Confirms each side that has not confirmed yet. newGame holds the result of the last call, so
    /// when both sides are confirmed it reflects the second update.
    /// </summary>
    private async Task<GameModel> ConfirmAndRecalculateRatingAsync(GameModel game, TelegramIds ids)
    {
        GameModel? newGame = null;
        if (!game.IsConfirmed1)
        {
            newGame = await ratingCalculator.ConfirmGameAndUpdateRatingAsync(game.Id, game.PlayerHand1.PlayerId);
        }

        if (!game.IsConfirmed2)
        {
            newGame = await ratingCalculator.ConfirmGameAndUpdateRatingAsync(game.Id, game.PlayerHand2.PlayerId);
        }

        // Neither side needed confirmation, so the exception aborts the caller's loop for the
        // remaining games.
        if (newGame == null)
        {
            throw new InvalidOperationException($"Unable to force confirm {game}.");
        }

        logger.LogInformation($"Game {newGame.Id} from batch {ids} has been forcibly confirmed.");

        return newGame ?? game;
    }

    /// <summary>
    /// Sends a private message to each hand that allows one. The Telegram id dereference relies on
    /// DetectAndProcessNoTelegramIdUsers having already filtered out hands without an id.
    /// </summary>
    private void SendForceConfirmPmNotification(
        GameModel game,
        PlayerModel player,
        TranslationBase translation,
        CancellationToken cancellationToken)
    {
        string messageText = string.Format(translation.ForceConfirm_game_was_forcibly_confirmed, player.ToUserLink());

        if (game.PlayerHand1.IsPMAllowed)
        {
            AddDeferred(botClient.SafeRespondPersonalMessage(
                logger,
                _database,
                game.PlayerHand1.TelegramUserId!.Value,
                messageText,
                cancellationToken));
        }

        if (game.PlayerHand2.IsPMAllowed)
        {
            AddDeferred(botClient.SafeRespondPersonalMessage(
                logger,
                _database,
                game.PlayerHand2.TelegramUserId!.Value,
                messageText,
                cancellationToken));
        }
    }

    /// <summary>
    /// Returns true when either hand has no Telegram id. It then posts a notice in the game's own
    /// chat and topic that names those players alongside the game's score line.
    /// </summary>
    private bool DetectAndProcessNoTelegramIdUsers(
        GameModel game,
        TranslationBase translation,
        CancellationToken cancellationToken)
    {
        // Capacity 2 because a game has exactly two hands to check.
        var list = new List<HandModel>(2);
        if (game.PlayerHand1.TelegramUserId == null)
        {
            list.Add(game.PlayerHand1);
        }

        if (game.PlayerHand2.TelegramUserId == null)
        {
            list.Add(game.PlayerHand2);
        }

        if (list.Count == 0)
        {
            return false;
        }

        logger.LogWarning("Unknown Telegram Id for {players}.", string.Join(", ", list));

        string gameText = string.Format(
            translation.New_unconfirmed_game_Template,
            game.PlayerHand1.ToHistoryLink(BotName),
            game.PlayerHand2.ToHistoryLink(BotName),
            game.Score1,
            game.Score2
        );

        string messageText = string.Format(
            translation.ForceConfirm_No_telegram_Id,
            gameText,
            string.Join(", ", list.Select(p => p.ToUserLink())));

        AddDeferred(botClient.SendMessage(
            game.Chat?.TelegramChatId is long telegramChatId ? telegramChatId : null!,
            messageText,
            ParseMode.Html,
            messageThreadId: game.TelegramTopicId,
            linkPreviewOptions: LinkPreviewOptions.Disabled,
            cancellationToken: cancellationToken));

        return true;
    }

    /// <summary>
    /// Runs the same dialog and initiator checks as ForceConfirmAsync, then removes the prompt and
    /// closes the dialog without changing any game.
    /// </summary>
    public async Task DiscardConfirmationAsync(
        CallbackQuery callbackQuery,
        PlayerModel player,
        CancellationToken cancellationToken)
    {
        long fromId = callbackQuery.From.Id;
        Message message = callbackQuery.Message!;
        TelegramIds ids = message.GetTelegramIds();
        TranslationBase translation = Translation(null);

        var command = await dialog.LoadCommandAsync(ids, player.Id) as ForceConfirmCommandData;
        if (command == null)
        {
            logger.LogWarning("Unable to locate force confirm dialog: {ids}", ids);
            return;
        }

        if (fromId != command.InitiatorId)
        {
            logger.LogWarning("Unexpected confirming person: {fromId}.", fromId);
            return;
        }

        AddDeferred(botClient.SafeAnswerCallbackQuery(
            logger,
            callbackQuery.Id,
            translation.Confirmation_accepted,
            cancellationToken: cancellationToken));

        AddDeferred(botClient.TryRemoveMessage(logger, ids, cancellationToken));
        await dialog.CompleteAsync(ids, message.Id, command, player.Id);
    }

    private bool ParamValidationFailed(
        PlayerModel from,
        Message? message,
        long? botId,
        TranslationBase translation,
        out string? errorText)
    {
        // The admin check comes first, so a non-admin gets the not-allowed text even when the
        // message is also not a valid reply.
        if (!IsSuperAdmin(from))
        {
            errorText = translation.Not_allowed_user;
            return true;
        }

        // The reply must exist and be authored by this bot, which rules out replies to user
        // messages or to other bots.
        if (message?.GetReplyToMessage() is not Message replyTo || replyTo.From!.Id != botId)
        {
            errorText = translation.ForceConfirm_unable_to_recognize_game;
            return true;
        }

        errorText = null;
        return false;
    }
}
