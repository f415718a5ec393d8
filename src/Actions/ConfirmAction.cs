/*
 * Handles the inline-button callbacks that confirm or discard reported games, for a single game
 * card and for batch cards listing several games. A press is first resolved to games through the
 * Telegram ids of the pressed message, which can be a group chat card or a player's private card.
 * If the presser matches a hand only by username, their Telegram user id is stored and the games
 * are reloaded. Confirmations go through the rating calculator, and each reply, card edit, private
 * message and push is handed to AddDeferred from ActionsBase instead of being awaited. After a
 * batch confirmation, the chat card and private cards are rebuilt from freshly loaded games.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Actions.Abstractions;
using ALDENO.Configuration;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.DataProviders.Models.Comparers;
using ALDENO.Exceptions;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.PushNotifications;
using ALDENO.RatingSystems;
using ALDENO.Services;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Actions;

/// <summary>
/// Handles both the single-game confirm/discard callbacks and the batch confirm-all/discard-all
/// callbacks. The rating calculator does the confirming; the chat service gives the chat's language
/// for texts.
/// </summary>
public class ConfirmAction(ILogger<ConfirmAction> logger,
        ITelegramBotClient botClient,
        IGameRepository gameRepository,
        IChatService chatService,
        CustomTitle customTitle,
        GameMessageGenerator gameMessageGenerator,
        IRatingCalculator ratingCalculator,
        IDiscardAction discardAction,
        IFcmNotificationService fcmNotificationService,
        IDbService database,
        BotSettings botSettings)
    : ActionsBase(logger, database, botSettings), IConfirmAction
{
    /// <summary>
    /// Callback data values compared against CallbackQuery.Data. The first two are handled by the
    /// single-game entry point, the two ending in All by ConfirmGamesAsync; any other value is only
    /// logged.
    /// </summary>
    public const string MATCH_CONFIRMED = "MatchConfirmed";
    public const string MATCH_DISCARDED = "MatchDiscarded";
    public const string MATCH_CONFIRMED_ALL = "MatchConfirmedAll";
    public const string MATCH_DISCARDED_ALL = "MatchDiscardedAll";

    /// <summary>
    /// Entry point for a button on a single-game card. It loads the game by the pressed message's
    /// ids, binds the presser's Telegram id if needed, checks that the presser is one of the two
    /// hands, then confirms or discards. Each outcome answers the callback query, so the client's
    /// button spinner is closed in every branch except an unknown callback value.
    /// </summary>
    public async Task ConfirmGameAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        var message = callbackQuery.Message;
        var ids = message.GetTelegramIds();
        var game = await gameRepository.GetGameAsync(ids);
        var fromId = callbackQuery.From.Id;
        var fromUser = callbackQuery.From;
        var chatLanguage = await chatService.GetChatLanguage(ids.ChatId);
        logger.LogInformation("Confirming game {ids} by {fromUser}): {callbackQuery.Data}", ids, fromUser, callbackQuery.Data);
        // The presser's player record is fetched or created before the game is known, so even a
        // rejected press yields a player row.
        PlayerModel confirmer = await fromUser.GetOrCreatePlayerAsync(_database, message.Chat.Id, cancellationToken);
        if (game == null)
        {
            logger.LogWarning($"Game with confirmation id {ids} not found.");
            AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Confirmation_Match_not_found, true, nameof(ConfirmGameAsync), cancellationToken: cancellationToken));
            return;
        }

        // Must run before the membership check below: a hand known only by username has no
        // TelegramUserId yet, so without this rebinding its rightful player would be rejected as
        // the wrong user.
        game = await UpdateUserProfileAndRefreshGameAsync(ids, game, fromUser);

        // Rejects presses from anyone whose Telegram id matches neither hand.
        if (fromId != game.PlayerHand1.TelegramUserId
            && fromId != game.PlayerHand2.TelegramUserId
            && !(callbackQuery.Data == MATCH_DISCARDED
                 && (fromId == game.PlayerHand1.TelegramUserId || fromId == game.PlayerHand2.TelegramUserId)
                 ))
        {
            // The expected id and username in the log come from the second hand only.
            logger.LogWarning($"Wrong user to confirm. Expected {(game.PlayerHand2.TelegramUserId.HasValue ? game.PlayerHand2.TelegramUserId : "null")} ({game.PlayerHand2.TelegramUsername}), actual {fromId} ({confirmer.GetDisplayName()}).");
            AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Confirmation_Wrong_user_to_confirm, true, nameof(ConfirmGameAsync), cancellationToken: cancellationToken));
            return;
        }

        switch (callbackQuery.Data)
        {
            case MATCH_CONFIRMED:
                // A second press by a side that has already confirmed is refused before the rating
                // calculator is called, so ratings are not touched again.
                if ((game.IsConfirmed1 && fromId == game.PlayerHand1.TelegramUserId)
                    || (game.IsConfirmed2 && fromId == game.PlayerHand2.TelegramUserId))
                {
                    AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Confirmation_already_confirmed, true, nameof(ConfirmGameAsync), cancellationToken: cancellationToken));
                    return;
                }

                // Any exception from the confirmation is caught here and turned into a user-facing
                // reply instead of escaping the callback handler.
                try
                {
                    await ConfirmGameAsync(game, confirmer, chatLanguage, cancellationToken);
                    AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Confirmation_accepted, false, nameof(ConfirmGameAsync), cancellationToken: cancellationToken));
                }
                catch (Exception e)
                {
                    logger.LogInformation($"Game {message.Chat.Id}:{message.Id} has NOT been confirmed: {e.Message}");
                    // An expired game gets an alert reply, the pressed message rewritten to the
                    // expired text in the chat's culture, and a private notice to both hands, each
                    // in that hand's own culture.
                    if (e is GameExpiredException)
                    {
                        AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Confirmation_expired, true, nameof(ConfirmGameAsync), cancellationToken: cancellationToken));
                        var expiredText = gameMessageGenerator.ConfirmationExpired(game, game.GetCultureInfo(chatLanguage));
                        // MessageId is read from the pressed message's ids, which belong to a real
                        // message, so the forced Value is taken here.
                        AddDeferred(botClient.SafeEditMessageText(logger, ids.ChatId, ids.MessageId!.Value, expiredText, parseMode: Telegram.Bot.Types.Enums.ParseMode.Html, linkPreviewOptions: LinkPreviewOptions.Disabled, cancellationToken: cancellationToken));
                        foreach (var h in new[] { game.PlayerHand1, game.PlayerHand2 })
                        {
                            var personalExpiredText = gameMessageGenerator.ConfirmationExpired(game, h.GetCultureInfo());
                            AddDeferred(SafeRespondPersonalMessage(botClient, h, personalExpiredText, cancellationToken));
                        }

                        return;
                    }

                    // For any other failure only the opponent of the presser is told, in the
                    // opponent's culture, that the match was not confirmed; the presser only sees
                    // the logged error.
                    var cultureInfo = fromId == game.PlayerHand1.TelegramUserId
                        ? game.PlayerHand2.GetCultureInfo(chatLanguage)
                        : game.PlayerHand1.GetCultureInfo(chatLanguage);
                    AddDeferred(SafeRespondPersonalMessage(botClient, fromId == game.PlayerHand1.TelegramUserId ? game.PlayerHand2 : game.PlayerHand1,
                        Translation(cultureInfo).Confirmation_Match_not_confirmed, cancellationToken));
                }

                break;

            // Discarding is allowed only while the game is not yet fully confirmed; after both
            // sides confirm, the press is refused with an alert and only logged.
            case MATCH_DISCARDED:
                logger.LogInformation($"Game {message.GetTelegramIds()} has been discarded by {fromUser}.");
                if (!game.IsConfirmed())
                {
                    AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Discard_accepted, false, nameof(ConfirmGameAsync), cancellationToken: cancellationToken));
                    // The player passed by the caller, not the freshly fetched confirmer, is
                    // handed to the discard action.
                    await discardAction.DiscardGameAsync(game, player, true, chatLanguage, cancellationToken);
                }
                else
                {
                    AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Discard_unavailable_for_already_confirmed_games, true, nameof(ConfirmGameAsync), cancellationToken: cancellationToken));
                    logger.LogWarning($"Attempt to discard already confirmed game {game}");
                }

                break;

            default:
                logger.LogWarning("Unexpected callback parameter: " + callbackQuery.Data);
                break;
        }
    }

    /// <summary>
    /// Confirms one game for one player and reacts to the result. It snapshots qualification points
    /// first, because ConfirmGameAndUpdateRatingAsync returns the game with updated values. If both
    /// sides have now confirmed, published cards are finalized and qualification congratulations go
    /// out; otherwise the opponent is told and the partial cards are redrawn. Returns the game as
    /// given back by the rating calculator.
    /// </summary>
    public async Task<GameModel> ConfirmGameAsync(GameModel game, PlayerModel confirmer, string chatLanguage, CancellationToken cancellationToken)
    {
        // A rated hand counts as already at the threshold, so the later "crossed the threshold"
        // test can never fire for it.
        var prevQualificationPoints1 = game.PlayerHand1.IsRated ? AldenoConfiguration.EloQualificationPoints : game.PlayerHand1.QualificationPoints;
        var prevQualificationPoints2 = game.PlayerHand2.IsRated ? AldenoConfiguration.EloQualificationPoints : game.PlayerHand2.QualificationPoints;
        var confirmedGame = await ratingCalculator.ConfirmGameAndUpdateRatingAsync(game.Id, confirmer.Id);
        var translation1 = Translation(confirmedGame.PlayerHand1.GetCultureInfo(chatLanguage));
        var translation2 = Translation(confirmedGame.PlayerHand2.GetCultureInfo(chatLanguage));
        if (confirmedGame.IsConfirmed())
        {
            logger.LogInformation($"Game {game} has been confirmed.");
            await ProcessConfirmedGameAsync(confirmedGame, translation1, translation2, chatLanguage, cancellationToken);
            // Congratulates only on the crossing itself: the previous value must be below
            // EloQualificationPoints and the new one at or above it. With a threshold of 10, a
            // move from 9 to 10 triggers it; 10 to 11 does not.
            if (prevQualificationPoints1 < AldenoConfiguration.EloQualificationPoints
                && confirmedGame.PlayerHand1.QualificationPoints >= AldenoConfiguration.EloQualificationPoints)
            {
                // The chat id is null when the game has no chat, in which case
                // SendQualificationCongrats posts nothing, but the push notification below is
                // still queued.
                SendQualificationCongrats(confirmedGame.Chat?.TelegramChatId, confirmedGame.TelegramTopicId, confirmedGame.PlayerHand1, chatLanguage, cancellationToken);
                AddDeferred(fcmNotificationService.SendQualificationPassedNotificationAsync(
                    confirmedGame.PlayerHand1.Player,
                    translation1.Push_QualificationPassed_Title,
                    translation1.Push_QualificationPassed_Text,
                    cancellationToken));
            }

            if (prevQualificationPoints2 < AldenoConfiguration.EloQualificationPoints
                && confirmedGame.PlayerHand2.QualificationPoints >= AldenoConfiguration.EloQualificationPoints)
            {
                SendQualificationCongrats(confirmedGame.Chat?.TelegramChatId, confirmedGame.TelegramTopicId, confirmedGame.PlayerHand2, chatLanguage, cancellationToken);
                AddDeferred(fcmNotificationService.SendQualificationPassedNotificationAsync(
                    confirmedGame.PlayerHand2.Player,
                    translation2.Push_QualificationPassed_Title,
                    translation2.Push_QualificationPassed_Text,
                    cancellationToken));
            }
        }
        else
        {
            logger.LogInformation($"Game {game} has been confirmed by one of players.");
            // confirmer.Id is an internal player id, so the opponent is picked by PlayerId, not by
            // Telegram id.
            SendConfirmationPMtoOpponent(confirmedGame, confirmer.Id, chatLanguage, cancellationToken);
            await ProcessPartiallyConfirmedGameAsync(confirmedGame, chatLanguage, cancellationToken);
        }

        return confirmedGame;
    }

    /// <summary>
    /// Redraws every card of a game that only one side has confirmed so far. The chat card shows
    /// the whole batch when the chat message carries more than one game, otherwise just this game.
    /// A private card is edited only when both its message id and the hand's Telegram id are known,
    /// because that user id is the chat id of the private message.
    /// </summary>
    private async Task ProcessPartiallyConfirmedGameAsync(GameModel game, string chatLanguage, CancellationToken cancellationToken)
    {
        if (game.Chat != null && game.TelegramMessageId.HasValue)
        {
            var batchGames = await gameRepository.GetAllGamesAsync(new TelegramIds(game));
            string text;
            InlineKeyboardMarkup keyboard;
            if (batchGames.Count > 1)
            {
                text = gameMessageGenerator.Confirmation(batchGames, chatLanguage, out keyboard);
            }
            else
            {
                // A null culture is passed for the shared chat card, and the chat language is
                // passed along with it.
                text = gameMessageGenerator.Confirmation(game, cultureInfo: null, chatLanguage, out keyboard);
            }

            AddDeferred(botClient.SafeEditMessageText(logger, game.Chat.TelegramChatId, game.TelegramMessageId.Value,
                text, parseMode: Telegram.Bot.Types.Enums.ParseMode.Html, linkPreviewOptions: LinkPreviewOptions.Disabled, replyMarkup: keyboard, cancellationToken: cancellationToken));
        }

        if (game.Player1MessageId.HasValue && game.PlayerHand1.TelegramUserId.HasValue)
        {
            // A hand that has already confirmed gets the ConfirmationDiscard variant of its
            // private card; a hand still to confirm gets the normal confirmation card built for
            // that hand.
            var text = game.IsConfirmed1
                ? gameMessageGenerator.ConfirmationDiscard(game, game.PlayerHand1.GetCultureInfo(chatLanguage), chatLanguage, out var keyboard)
                : gameMessageGenerator.Confirmation(game, game.PlayerHand1.GetCultureInfo(chatLanguage), chatLanguage, out keyboard, game.PlayerHand1);
            AddDeferred(botClient.SafeEditMessageText(logger, game.PlayerHand1.TelegramUserId.Value, game.Player1MessageId.Value,
                text, parseMode: Telegram.Bot.Types.Enums.ParseMode.Html, linkPreviewOptions: LinkPreviewOptions.Disabled, replyMarkup: keyboard, cancellationToken: cancellationToken));
        }

        if (game.Player2MessageId.HasValue && game.PlayerHand2.TelegramUserId.HasValue)
        {
            var text = game.IsConfirmed2
                ? gameMessageGenerator.ConfirmationDiscard(game, game.PlayerHand2.GetCultureInfo(chatLanguage), chatLanguage, out var keyboard)
                : gameMessageGenerator.Confirmation(game, game.PlayerHand2.GetCultureInfo(chatLanguage), chatLanguage, out keyboard, game.PlayerHand2);
            AddDeferred(botClient.SafeEditMessageText(logger, game.PlayerHand2.TelegramUserId.Value, game.Player2MessageId.Value,
                text, parseMode: Telegram.Bot.Types.Enums.ParseMode.Html, linkPreviewOptions: LinkPreviewOptions.Disabled, replyMarkup: keyboard, cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Finalizes a fully confirmed game: publishes or updates the chat card, deletes both private
    /// confirmation cards, sends each hand the result in its own culture, pushes a notification to
    /// each, and updates both players' custom titles.
    /// </summary>
    private async Task ProcessConfirmedGameAsync(GameModel game, TranslationBase translation1, TranslationBase translation2, string chatLanguage, CancellationToken cancellationToken)
    {
        if (game.Chat != null)
        {
            if (!game.TelegramMessageId.HasValue)
            {
                // batch message has not been published
                var newConfirmedText = gameMessageGenerator.NewConfirmedGame(game, game.GetCultureInfo(chatLanguage));
                try
                {
                    // The new message id is stored only after the send succeeds; if the bot cannot
                    // post in the chat, the error is logged and the game keeps no message id.
                    var botMessage = await botClient.RespondInChat(game.Chat.TelegramChatId, game.TelegramTopicId, newConfirmedText, cancellationToken: cancellationToken);
                    await gameRepository.UpdateGameMessageIdAsync(game.Id, botMessage.Id);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Unable to send new game information to chat {chatId}. Bot may not have access to the chat.", game.Chat.TelegramChatId);
                }
            }
            else
            {
                string groupConfirmedText;
                // update existing batch message or game message
                var batchGames = await gameRepository.GetAllGamesAsync(new TelegramIds(game));
                // When other games share the chat message, the batch card is rebuilt with its
                // keyboard; a lone game gets the plain confirmed text and no keyboard is passed
                // with it.
                if (batchGames.Count > 1)
                {
                    groupConfirmedText = gameMessageGenerator.Confirmation(batchGames, chatLanguage, out var keyboard);
                    AddDeferred(botClient.SafeEditMessageText(logger, game.Chat.TelegramChatId, game.TelegramMessageId.Value,
                        groupConfirmedText, parseMode: Telegram.Bot.Types.Enums.ParseMode.Html, linkPreviewOptions: LinkPreviewOptions.Disabled, replyMarkup: keyboard, cancellationToken: cancellationToken));
                }
                else
                {
                    groupConfirmedText = gameMessageGenerator.NewConfirmedGame(game, game.GetCultureInfo(chatLanguage));
                    AddDeferred(botClient.SafeEditMessageText(logger, game.Chat.TelegramChatId, game.TelegramMessageId.Value,
                        groupConfirmedText, parseMode: Telegram.Bot.Types.Enums.ParseMode.Html, linkPreviewOptions: LinkPreviewOptions.Disabled, cancellationToken: cancellationToken));
                }
            }
        }

        // Private cards are removed rather than edited, since the result is sent as a new private
        // message just below.
        if (game.Player1MessageId.HasValue && game.PlayerHand1.TelegramUserId.HasValue)
        {
            AddDeferred(botClient.TryRemoveMessage(logger, game.PlayerHand1.TelegramUserId.Value, game.Player1MessageId.Value, cancellationToken));
        }

        if (game.Player2MessageId.HasValue && game.PlayerHand2.TelegramUserId.HasValue)
        {
            AddDeferred(botClient.TryRemoveMessage(logger, game.PlayerHand2.TelegramUserId.Value, game.Player2MessageId.Value, cancellationToken));
        }

        // send result to each confirmer
        var privateConfirmedText = gameMessageGenerator.NewConfirmedGame(game, translation1.CultureInfo);
        AddDeferred(SafeRespondPersonalMessage(botClient, game.PlayerHand1, privateConfirmedText, cancellationToken));
        privateConfirmedText = gameMessageGenerator.NewConfirmedGame(game, translation2.CultureInfo);
        AddDeferred(SafeRespondPersonalMessage(botClient, game.PlayerHand2, privateConfirmedText, cancellationToken));

        // send push notifications
        AddDeferred(fcmNotificationService.SendConfirmedGameNotificationAsync(game.PlayerHand1.Player,
            game, translation1.Push_GameConfirmed_Title, translation1.Push_GameConfirmed_Text, cancellationToken));
        AddDeferred(fcmNotificationService.SendConfirmedGameNotificationAsync(game.PlayerHand2.Player,
            game, translation2.Push_GameConfirmed_Title, translation2.Push_GameConfirmed_Text, cancellationToken));

        // The chat id may be null here; both hands get a title update regardless.
        AddDeferred(customTitle.UpdateCustomTitleAsync(game.Chat?.TelegramChatId, game.PlayerHand1.PlayerId, cancellationToken));
        AddDeferred(customTitle.UpdateCustomTitleAsync(game.Chat?.TelegramChatId, game.PlayerHand2.PlayerId, cancellationToken));
    }

    /// <summary>
    /// Posts a qualification congratulation to the game's chat, or does nothing when there is no
    /// chat id.
    /// </summary>
    private void SendQualificationCongrats(long? chatId, int? topicId, HandModel player, string chatLanguage, CancellationToken cancellationToken)
    {
        if (chatId == null)
        {
            return;
        }

        var text = gameMessageGenerator.QualificationCongrats(player, chatLanguage);

        AddDeferred(SafeSendChatMessageAsync(chatId.Value, topicId, text, cancellationToken));
    }

    /// <summary>
    /// Sends a chat message and logs failures as warnings, so a deferred send cannot fault on
    /// missing chat access.
    /// </summary>
    private async Task SafeSendChatMessageAsync(long chatId, int? topicId, string text, CancellationToken cancellationToken)
    {
        try
        {
            await botClient.RespondInChat(chatId, topicId, text, cancellationToken: cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogWarning(e, "Unable to send message to chat {chatId}. Bot may not have access to the chat.", chatId);
        }
    }

    /// <summary>
    /// Compares fromId with PlayerId, so it expects an internal player id; if it matches neither
    /// hand, the first hand becomes the receiver.
    /// </summary>
    private void SendConfirmationPMtoOpponent(GameModel game, int fromId, string chatLanguage, CancellationToken cancellationToken)
    {
        HandModel confirmer, reciever;
        if (fromId == game.PlayerHand1.PlayerId)
        {
            confirmer = game.PlayerHand1;
            reciever = game.PlayerHand2;
        }
        else
        {
            confirmer = game.PlayerHand2;
            reciever = game.PlayerHand1;
        }

        SendConfirmationNotification(reciever, confirmer, chatLanguage, cancellationToken);
    }

    /// <summary>
    /// The message is the receiver's Player_confirmed_match template with a history link to the
    /// confirmer formatted into it, in the receiver's culture.
    /// </summary>
    private void SendConfirmationNotification(HandModel reciever, HandModel confirmer, string chatLanguage, CancellationToken cancellationToken)
    {
        AddDeferred(SafeRespondPersonalMessage(botClient, reciever,
            string.Format(Translation(reciever.GetCultureInfo(chatLanguage)).Player_confirmed_match, confirmer.ToHistoryLink(BotName)),
            cancellationToken));
    }

    /// <summary>
    /// Binds the presser's Telegram id to a hand that so far is known only by username, then
    /// reloads the game so later id comparisons see the binding. The test reads as (hand 2 unbound
    /// and its username matches) or (hand 1 unbound and its username matches). Without a username,
    /// with no match, or if the reload returns null, the passed-in game is returned unchanged.
    /// </summary>
    private async Task<GameModel> UpdateUserProfileAndRefreshGameAsync(TelegramIds ids, GameModel game, User fromUser)
    {
        GameModel? resultingGame = null;
        if (fromUser.Username != null)
        {
            if (game is { PlayerHand2.TelegramUserId: null }
                && fromUser.Username.Equals(game.PlayerHand2.TelegramUsername) ||
                game is { PlayerHand1.TelegramUserId: null }
                && fromUser.Username.Equals(game.PlayerHand1.TelegramUsername))
            {
                await _database.UpdateTelegramUserIdAsync(fromUser.Username, fromUser.Id, fromUser.FullName(), fromUser.LanguageCode);
                resultingGame = await gameRepository.GetGameAsync(ids);
            }
        }

        return resultingGame ?? game;
    }

    /// <summary>
    /// Batch version of the username binding. It takes the first game where an unbound hand's
    /// username equals the presser's, stores the presser's id under that username, and reloads the
    /// unconfirmed games so the id is seen everywhere. The returned game is non-null only when a
    /// binding happened, and the caller uses that as proof of membership.
    /// </summary>
    private async Task<(IEnumerable<GameModel> games, GameModel? resultingGame)> UpdateUserProfileAndRefreshGamesAsync(TelegramIds ids, IEnumerable<GameModel> games, User fromUser)
    {
        var fromUsername = fromUser.Username;
        var fromId = fromUser.Id;
        var resultingGame = games.FirstOrDefault(game => game.PlayerHand1.TelegramUserId == null && game.PlayerHand1.TelegramUsername.Equals(fromUsername) ||
                                                          game.PlayerHand2.TelegramUserId == null && game.PlayerHand2.TelegramUsername.Equals(fromUsername));
        if (resultingGame != null)
        {
            // Chooses which hand's stored username to update: hand 1 if it is the unbound matching
            // one, otherwise hand 2.
            var telegramUsername = resultingGame.PlayerHand1.TelegramUserId == null && fromUsername.Equals(resultingGame.PlayerHand1.TelegramUsername)
                ? resultingGame.PlayerHand1.TelegramUsername
                : resultingGame.PlayerHand2.TelegramUsername;
            await _database.UpdateTelegramUserIdAsync(telegramUsername, fromId, fromUser.FullName(), fromUser.LanguageCode);
            games = await GetUnconfirmedGamesAsync(ids, fromId, fromUsername);
        }

        return (games, resultingGame);
    }

    /// <summary>
    /// Entry point for the confirm-all and discard-all buttons on a batch card, pressed either in
    /// the chat or in a private message. Only games that are unconfirmed, not discarded and have
    /// the presser as a hand are processed. Each game is confirmed in turn, and the private "player
    /// confirmed" messages are sent at most once per opponent. Unless the press was discard-all,
    /// the batch cards are refreshed at the end.
    /// </summary>
    public async Task ConfirmGamesAsync(CallbackQuery callbackQuery, CancellationToken cancellationToken)
    {
        // Both maps are keyed by the receiving opponent's PlayerId and hold (receiver, confirmer)
        // pairs; the key deduplicates opponents who appear in several games.
        Dictionary<int, (HandModel reciever, HandModel confirmer)> partialOpponents;
        Dictionary<int, (HandModel reciever, HandModel confirmer)> finishedOpponents;
        var message = callbackQuery.Message;
        var ids = message.GetTelegramIds();
        var fromUser = callbackQuery.From;
        var fromUsername = callbackQuery.From.Username;
        var fromId = callbackQuery.From.Id;
        var chatLanguage = await chatService.GetChatLanguage(ids.ChatId);
        PlayerModel confirmer = await fromUser.GetOrCreatePlayerAsync(_database, message.Chat.Id, cancellationToken);
        // An empty result can mean the batch is already fully confirmed or discarded, or the
        // presser is not a hand in any of its games.
        var games = await GetUnconfirmedGamesAsync(ids, fromId, fromUsername);
        if (!games.Any())
        {
            logger.LogWarning($"Game with confirmation id {ids} not found for user {fromId} ({fromUsername}).");
            AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Confirmation_No_unconfirmed_games, true, nameof(ConfirmGamesAsync), cancellationToken: cancellationToken));
            return;
        }

        (games, var resultingGame) = await UpdateUserProfileAndRefreshGamesAsync(ids, games, fromUser);

        // With no new binding, the presser must match a hand by Telegram id in at least one
        // remaining game.
        if (resultingGame == null && !games.Any(game => fromId == game.PlayerHand1.TelegramUserId || fromId == game.PlayerHand2.TelegramUserId))
        {
            logger.LogWarning($"Wrong user to confirm {ids}. Attempt from {fromId} ({fromUsername}).");
            AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Confirmation_Wrong_user_to_confirm, true, nameof(ConfirmGamesAsync), cancellationToken: cancellationToken));
            return;
        }

        switch (callbackQuery.Data)
        {
            case MATCH_CONFIRMED_ALL:
                // Every remaining game already has the presser's side confirmed, so the press
                // changes nothing and is refused with an alert.
                if (games.All(game => game.IsConfirmed1 && fromId == game.PlayerHand1.TelegramUserId || game.IsConfirmed2 && fromId == game.PlayerHand2.TelegramUserId))
                {
                    logger.LogWarning($"All games from batch {ids} were already confirmed by {fromId} ({fromUsername}).");
                    AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Confirmation_already_confirmed, true, nameof(ConfirmGamesAsync), cancellationToken: cancellationToken));
                    return;
                }

                // Distinct hands across the batch, deduplicated by HandModelIdComparer, so a
                // player in several games is counted once for titles and qualification.
                var players = games.Select(g => g.PlayerHand1).Union(games.Select(g => g.PlayerHand2)).Distinct(new HandModelIdComparer());
                // Lazy query over the hands loaded before any confirmation; it is enumerated after
                // the loop, and each matching hand is then reloaded from the database to read its
                // new points.
                var unqualified = players.Where(p => !p.IsRated && p.QualificationPoints < AldenoConfiguration.EloQualificationPoints);
                partialOpponents = new Dictionary<int, (HandModel reciever, HandModel confirmer)>();
                finishedOpponents = new Dictionary<int, (HandModel reciever, HandModel confirmer)>();
                var confirmationMessages = await gameRepository.GetConfirmationMessagesForGamesAsync(games.Select(g => g.Id));
                // Set of (PlayerId, GameId) pairs for which a player has a private confirmation
                // card. Such players get their card refreshed at the end instead of a separate
                // confirmed-game message.
                var playerGamesWithCard = confirmationMessages
                    .SelectMany(c => c.Games.Select(cg => (c.PlayerId, cg.GameId)))
                    .ToHashSet();
                foreach (var game in games)
                {
                    // Taken from the state loaded before this press, so a game the presser had
                    // already confirmed is not reported to the opponent again below.
                    var alreadyConfirmedByConfirmer = game.PlayerHand1.PlayerId == confirmer.Id
                        ? game.IsConfirmed1
                        : game.IsConfirmed2;

                    GameModel confirmedGame;
                    try
                    {
                        confirmedGame = await ratingCalculator.ConfirmGameAndUpdateRatingAsync(game.Id, confirmer.Id);
                    }
                    catch (GameExpiredException)
                    {
                        ProcessExpiredGames(callbackQuery, game, cancellationToken);
                        // The break leaves the foreach, not the switch, so games after the expired
                        // one are not confirmed on this press; the code after the loop still runs.
                        break;
                    }

                    (HandModel reciever, HandModel confirmer) confirmPair = confirmedGame.PlayerHand1.PlayerId != confirmer.Id
                        ? (confirmedGame.PlayerHand1, confirmedGame.PlayerHand2)
                        : (confirmedGame.PlayerHand2, confirmedGame.PlayerHand1);

                    if (confirmedGame.IsConfirmed())
                    {
                        logger.LogInformation($"Game {confirmedGame.Id} from batch {ids} has been confirmed.");
                        var newConfirmedText = gameMessageGenerator.NewConfirmedGame(confirmedGame, confirmedGame.GetCultureInfo(chatLanguage));
                        foreach (var player in new[] { confirmedGame.PlayerHand1, confirmedGame.PlayerHand2 })
                        {
                            // Players holding a private card for this game are skipped here; they
                            // see the result when their cards are refreshed.
                            if (!playerGamesWithCard.Contains((player.PlayerId, confirmedGame.Id)))
                            {
                                AddDeferred(SafeRespondPersonalMessage(botClient, player, newConfirmedText, cancellationToken));
                            }
                        }

                        // A finished game's opponent is recorded only if they hold a card for it;
                        // TryAdd keeps the first pair seen for that opponent.
                        if (playerGamesWithCard.Contains((confirmPair.reciever.PlayerId, confirmedGame.Id)))
                        {
                            finishedOpponents.TryAdd(confirmPair.reciever.PlayerId, confirmPair);
                        }
                    }
                    else if (!alreadyConfirmedByConfirmer)
                    {
                        logger.LogInformation($"Game {confirmedGame.Id} ({ids}) has been confirmed by one of players {fromId} ({fromUsername}).");
                        // Indexer assignment, so if an opponent appears in several partially
                        // confirmed games, the last pair wins and only one notification follows.
                        partialOpponents[confirmPair.reciever.PlayerId] = confirmPair;
                    }
                }

                var terminalCardPlayers = await GetTerminalCardPlayersAsync(ids);

                // Each partial opponent is notified once; a finished opponent is notified only if
                // not already covered by the partial set and not among the players returned by
                // GetTerminalCardPlayersAsync. Example: opponent 7 with one game now fully
                // confirmed and another only partly is in both maps and gets exactly one message,
                // from the partial set.
                foreach (var (rec, con) in partialOpponents.Values.Concat(finishedOpponents.Where(kv => !partialOpponents.ContainsKey(kv.Key) && !terminalCardPlayers.Contains(kv.Key)).Select(kv => kv.Value)))
                {
                    SendConfirmationNotification(rec, con, chatLanguage, cancellationToken);
                }

                AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Confirmation_accepted, false, nameof(ConfirmGamesAsync), cancellationToken: cancellationToken));

                // send qualification notification if qualification was passed 
                foreach (var unqualifiedPlayer in unqualified)
                {
                    var player = await _database.GetHandAsync(unqualifiedPlayer.Id);
                    if (player.QualificationPoints >= AldenoConfiguration.EloQualificationPoints)
                    {
                        SendQualificationCongrats(ids.ChatId, ids.TopicId, player, chatLanguage, cancellationToken);
                    }
                }

                // refresh custom titles for users who can have changed
                var titleChatId = games.FirstOrDefault(g => g.Chat != null)?.Chat?.TelegramChatId;
                foreach (var player in players)
                {
                    AddDeferred(customTitle.UpdateCustomTitleAsync(titleChatId, player.PlayerId, cancellationToken));
                }

                break;

            case MATCH_DISCARDED_ALL:
                logger.LogInformation($"Player {fromUser} is trying to discard game {ids}.");
                // Only the not-yet-confirmed games are offered for discarding, and the method
                // returns without refreshing cards, leaving that to the discard flow.
                await discardAction.AskDiscardAsync(games.Where(g => !g.IsConfirmed()), callbackQuery, confirmer, chatLanguage, cancellationToken);
                return;

            default:
                logger.LogWarning("Unexpected callback parameter: " + callbackQuery.Data);
                break;
        }

        // Reloaded after all confirmations so the cards show current state.
        var batchGames = await GetBatchGamesAsync(ids);

        var refreshIds = ids;
        // A press from a private card has a message id that no game's chat message matches. The
        // chat card is then found through any game that has a chat message, or, when none has, the
        // ids are built with a null message id so RefreshBatchCardsAsync edits no chat message.
        if (!batchGames.Any(g => g.TelegramMessageId == ids.MessageId))
        {
            var anchorGame = batchGames.FirstOrDefault(g => g.Chat != null && g.TelegramMessageId.HasValue);
            refreshIds = anchorGame != null
                ? new TelegramIds(anchorGame)
                : new TelegramIds(ids.ChatId, null, ids.TopicId);
        }

        await RefreshBatchCardsAsync(batchGames, refreshIds, chatLanguage, cancellationToken);
    }

    /// <summary>
    /// Reports an expired game in a batch: an alert on the callback and a private notice to both
    /// hands in their own cultures. Unlike the single-game path, the chat card is left to the later
    /// refresh.
    /// </summary>
    private void ProcessExpiredGames(CallbackQuery callbackQuery, GameModel game, CancellationToken cancellationToken)
    {
        AddDeferred(botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, Translation().Confirmation_expired, true, nameof(ProcessExpiredGames), cancellationToken: cancellationToken));
        foreach (var player in new[] { game.PlayerHand1, game.PlayerHand2 })
        {
            var personalExpiredText = gameMessageGenerator.ConfirmationExpired(game, player.GetCultureInfo());
            AddDeferred(SafeRespondPersonalMessage(botClient, player, personalExpiredText, cancellationToken));
        }
    }

    /// <summary>
    /// Narrows the batch to games still open for this presser: not fully confirmed, not discarded,
    /// and with the presser as a hand either by Telegram id or by the username of a hand whose id
    /// is not yet set.
    /// </summary>
    private async Task<IEnumerable<GameModel>> GetUnconfirmedGamesAsync(TelegramIds confirmationIds, long fromId, string? fromUsername)
    {
        var games = await GetBatchGamesAsync(confirmationIds);
        return games
            .Where(game => !game.IsConfirmed()
                           && !game.DiscardedById.HasValue
                           && (game.PlayerHand1.TelegramUserId == fromId
                               || game.PlayerHand2.TelegramUserId == fromId
                               || (game.PlayerHand1.TelegramUserId == null && game.PlayerHand1.TelegramUsername == fromUsername)
                               || (game.PlayerHand2.TelegramUserId == null && game.PlayerHand2.TelegramUsername == fromUsername))
            );
    }

    /// <summary>
    /// Resolves a pressed message to its batch. Chat-message ids are tried first. If nothing
    /// matches, the ids are treated as a private confirmation message, and when one of those games
    /// has a published chat message, the whole chat batch is loaded instead. Otherwise the
    /// private-card games themselves are returned, which may be an empty list.
    /// </summary>
    private async Task<List<GameModel>> GetBatchGamesAsync(TelegramIds confirmationIds)
    {
        var games = await gameRepository.GetAllGamesAsync(confirmationIds);
        if (games.Count > 0)
        {
            return games;
        }

        var pmGames = await gameRepository.GetGamesByConfirmationMessageAsync(confirmationIds);
        var chatGame = pmGames.FirstOrDefault(g => g.Chat != null && g.TelegramMessageId.HasValue);
        if (chatGame != null)
        {
            var chatGames = await gameRepository.GetAllGamesAsync(new TelegramIds(chatGame));
            if (chatGames.Count > 0)
            {
                return chatGames;
            }
        }

        return pmGames;
    }

    /// <summary>
    /// Reloads the batch for the given ids and passes it to the ActionsBase overload of the same
    /// name.
    /// </summary>
    private async Task<HashSet<int>> GetTerminalCardPlayersAsync(TelegramIds ids)
    {
        var batchGames = await GetBatchGamesAsync(ids);
        return await GetTerminalCardPlayersAsync(gameRepository, batchGames);
    }

    /// <summary>
    /// Redraws the batch after a confirm-all: the chat card when a message id is known, then the
    /// private cards through RefreshBatchPmCardsAsync. The sequence is materialized once so both
    /// steps see the same games, and nothing is done for an empty batch.
    /// </summary>
    private async Task RefreshBatchCardsAsync(IEnumerable<GameModel> batchGames, TelegramIds chatIds, string chatLanguage, CancellationToken cancellationToken)
    {
        var games = batchGames.ToList();
        if (games.Count == 0)
        {
            return;
        }

        if (chatIds.MessageId.HasValue)
        {
            var text = gameMessageGenerator.Confirmation(games, chatLanguage, out var keyboard);
            AddDeferred(botClient.SafeEditMessageText(logger, chatIds.ChatId, chatIds.MessageId.Value, text, parseMode: Telegram.Bot.Types.Enums.ParseMode.Html, linkPreviewOptions: LinkPreviewOptions.Disabled, replyMarkup: keyboard, cancellationToken: cancellationToken));
        }

        await RefreshBatchPmCardsAsync(botClient, gameRepository, gameMessageGenerator, games, chatLanguage, cancellationToken);
    }
}
