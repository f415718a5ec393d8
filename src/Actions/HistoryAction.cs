/*
 * Builds a paged Telegram message that shows one hand's game history, for the /myinfo and whois
 * commands, for direct requests by hand id, and for the inline page buttons. Each path resolves a
 * hand and creates a PageInfo. It loads one page of games through the game repository, using
 * either the latest games or only the games shared with one player. It then joins a header from
 * GenerateHeaderAsync with a games list from GenerateGamesListMessage. PushPagedMessage adds
 * navigation and buttons whose callback data is built from GET_HISTORY or GET_FILTERED_HISTORY.
 * The two TryParse methods read that data back when a button is pressed, and the page is then
 * re-rendered by editing the same message.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Globalization;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Commands.Parsers;
using ALDENO.Configuration;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Pagination;
using ALDENO.Services;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;
using ALDENO.Types;
using ALDENO.Types.ApiResponses;

namespace ALDENO.Actions
{
    /// <summary>
    /// Handles the history commands and callbacks on top of ActionsBase, which supplies _database,
    /// _botSettings, Translation, DefaultRatingType, BotName, RatingName, AddDeferred and
    /// SafeRespondPersonalMessage as they are used here.
    /// </summary>
    public class HistoryAction : ActionsBase
    {
        private readonly ILogger<HistoryAction> _logger;
        private readonly ITelegramBotClient _botClient;
        private readonly IGameRepository _gameRepository;
        private readonly IPlayerEntityParser _playerEntityParser;
        private readonly IPlayerService _playerService;
        private readonly IChatService _chatService;
        /// <summary>
        /// Used both to send into group chats and to edit existing messages, including ones known
        /// only by an EphemeralMessageId.
        /// </summary>
        private readonly IEphemeralMessenger _ephemeralMessenger;

        public HistoryAction(ILogger<HistoryAction> logger, IDbService database, BotSettings botSettings,
            ITelegramBotClient botClient, IGameRepository gameRepository, IPlayerEntityParser playerEntityParser,
            IPlayerService playerService, IChatService chatService, IEphemeralMessenger ephemeralMessenger)
            : base(logger, database, botSettings)
        {
            _logger = logger;
            _botClient = botClient;
            _gameRepository = gameRepository;
            _playerEntityParser = playerEntityParser;
            _playerService = playerService;
            _chatService = chatService;
            _ephemeralMessenger = ephemeralMessenger;
        }
        /// <summary>
        /// Callback prefixes, written by PushPagedMessage and matched ordinally as the first
        /// segment by the parsers. The data is split on '_', so neither prefix may contain an
        /// underscore.
        /// </summary>
        public const string GET_HISTORY = "getHistory";
        public const string GET_FILTERED_HISTORY = "getFilteredHistory";

        /// <summary>
        /// Shows page 1 of the caller's own hand of the default rating type, in the caller's
        /// culture, and addresses the result to the caller's Telegram user id. TelegramUserId is
        /// read with !.Value, so a player without one makes this throw.
        /// </summary>
        public async Task MyInfoCommandAsync(Message message, PlayerModel player, CancellationToken cancellationToken)
        {
            var chatLanguage = await _chatService.GetChatLanguage(message.Chat.Id);
            // In private chats the command message is kept, and elsewhere it is only removed when
            // removal is allowed. The deletion is deferred rather than awaited.
            if (IsRemoveCommandAllowed() && message.Chat.Type != ChatType.Private)
            {
                AddDeferred(_botClient.TryRemoveMessage(_logger, message, cancellationToken));
            }

            var hand = player.Hand(DefaultRatingType);
            var pageInfo = new PageInfo();
            // Returns the page of games and an import record that may be null. The list text
            // weaves that record in among the games by date.
            var (games, import) = await _gameRepository.GetLatestGamesAsync(hand.Id, pageInfo, cancellationToken: cancellationToken);
            // The header reads TotalItems and CurrentPage from the same PageInfo instance that was
            // passed to the query above.
            var text = await GenerateHeaderAsync(player, hand, null, pageInfo);
            text += GenerateGamesListMessage(games, hand, CultureInfoHelper.GetCultureInfo(player, chatLanguage), import);
            // The command message goes along as the source, so its chat type decides between
            // sending into the group and sending a personal message when no message id is set.
            await PushPagedMessage(text, hand, null, pageInfo, new TelegramIds(player.TelegramUserId!.Value), message, cancellationToken);
        }

        /// <summary>
        /// Shows page 1 for any hand by id. A missing hand is logged and rethrown as
        /// InvalidConstraintException with the source message details. No culture is passed to the
        /// list, so it falls back to CurrentCultureInfo. No source message is passed on, so
        /// PushPagedMessage either edits the message in ids or sends a personal message.
        /// </summary>
        public async Task ShowHandHistoryAsync(PlayerModel player, int targetHandId, TelegramIds ids, Message message, CancellationToken cancellationToken)
        {
            HandModel? hand;
            try
            {
                hand = await _database.GetHandAsync(targetHandId, true);
            }
            catch (HandNotFoundException)
            {
                _logger.LogError($"Unable to locate hand id {targetHandId}.");
                throw new InvalidConstraintException(GenerateErrorDetails($"Unable to locate hand id {targetHandId}.", message));
            }
            var pageInfo = new PageInfo();
            var (games, import) = await _gameRepository.GetLatestGamesAsync(hand.Id, pageInfo, cancellationToken: cancellationToken);
            var text = await GenerateHeaderAsync(player, hand, null, pageInfo);
            text += GenerateGamesListMessage(games, hand, null, import);
            await PushPagedMessage(text, hand, null, pageInfo, ids, null, cancellationToken);
        }

        /// <summary>
        /// Adds the source ids, date and text of the message to the error text, so the failing
        /// request can be traced.
        /// </summary>
        private static string GenerateErrorDetails(string error, Message message)
            => $"{error}\n\nSource message ids: {message.GetTelegramIds()}" +
               $"\nMessage date: {message.Date}\n\nMessage content:\n\n{message.Text}";

        /// <summary>
        /// Shows page 1 of only the games between this hand and one other player, without an import
        /// record. Because a filter player is set, the header shows a "filtered by" line in place
        /// of the joint-games and record notes.
        /// </summary>
        public async Task ShowHandHistoryFilteredAsync(int targetHandId, int filteredPlayerId, TelegramIds ids, CancellationToken cancellationToken)
        {
            HandModel? hand;
            try
            {
                hand = await _database.GetHandAsync(targetHandId, true);
            }
            catch (HandNotFoundException)
            {
                _logger.LogError($"Unable to locate hand id {targetHandId}.");
                throw new InvalidConstraintException($"Unable to locate hand id {targetHandId}.");
            }

            var player = await _playerService.GetPlayerAsync(filteredPlayerId);
            if (player == null)
            {
                _logger.LogError($"Unable to locate player id {filteredPlayerId}.");
            }

            var pageInfo = new PageInfo();
            // The filter player's id is written into the page buttons' callback data, so later
            // pages keep the same filter.
            var games = await _gameRepository.GetGamesForBothAsync(hand.Id, player!, pageInfo, default);
            var text = await GenerateHeaderAsync(player!, hand, player, pageInfo);
            text += GenerateGamesListMessage(games, hand, null, null);
            await PushPagedMessage(text, hand, player, pageInfo, ids, null, cancellationToken);
        }


        /// <summary>
        /// Resolves whose history the asker wants, then shows page 1 of that player's default hand
        /// to the asker. Unlike /myinfo, the command message is removed in any chat type when
        /// removal is allowed. An unresolved target gets an ephemeral notice in the asker's
        /// language.
        /// </summary>
        public async Task WhoisCommandAsync(Message message, PlayerModel asker, CancellationToken cancellationToken)
        {
            var chatLanguage = await _chatService.GetChatLanguage(message.Chat.Id);
            if (IsRemoveCommandAllowed())
            {
                AddDeferred(_botClient.TryRemoveMessage(_logger, message.GetTelegramIds(), cancellationToken));
            }

            var player = await GetWhoisTargetAsync(message, cancellationToken);
            if (player is null)
            {
                var text = Translation(CultureInfoHelper.GetCultureInfo(asker, chatLanguage)).Whois_unknown;
                AddDeferred(_ephemeralMessenger.SendAsync(message, text, EphemeralFallback.VisibleWithNotice, cancellationToken));
                return;
            }

            var pageInfo = new PageInfo();
            // The target is reloaded with includeHands: true so Hand(DefaultRatingType) can pick
            // from its hands. Some lookups in GetWhoisTargetAsync load the player without them.
            player = await _playerService.GetPlayerAsync(player.Id, includeHands: true);
            var hand = player!.Hand(DefaultRatingType);
            var (games, import) = await _gameRepository.GetLatestGamesAsync(hand.Id, pageInfo, cancellationToken: cancellationToken);
            // The asker is passed as the viewer, so the joint-games note compares the asker with
            // the target's owner.
            var text2 = await GenerateHeaderAsync(asker, hand, null, pageInfo);
            text2 += GenerateGamesListMessage(games, hand, CultureInfoHelper.GetCultureInfo(asker, chatLanguage), import);
            await PushPagedMessage(text2, hand, null, pageInfo, new TelegramIds(asker.TelegramUserId!.Value), message, cancellationToken);
        }

        /// <summary>
        /// Re-renders the page named in a pressed button's callback data and edits the message that
        /// carried the button. Unparsable data throws ArgumentException. Here the list culture
        /// comes from the hand rather than from the viewer.
        /// </summary>
        public async Task NavigateThroughHistoryAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
        {
            var (success, hand, pageInfo) = await TryParseHistoryCallbackAsync(callbackQuery.Data!);
            if (!success)
            {
                throw new ArgumentException("Unable to parse callback data: "+callbackQuery.Data, nameof(callbackQuery));
            }
            var ids = callbackQuery.Message!.GetTelegramIds();
            var (games, import) = await _gameRepository.GetLatestGamesAsync(hand.Id, pageInfo, cancellationToken: cancellationToken);
            var chatLanguage = await _chatService.GetChatLanguage(ids.ChatId);
            var text = await GenerateHeaderAsync(player, hand, null, pageInfo);
            text += GenerateGamesListMessage(games, hand, CultureInfoHelper.GetCultureInfo(hand, chatLanguage), import);
            await PushPagedMessage(text, hand, null, pageInfo, ids, callbackQuery.Message, cancellationToken);
        }

        public async Task NavigateThroughFilteredHistoryAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
        {
            // Same as the unfiltered navigation, except the hand, the filter player and the page
            // all come from the callback data.
            var (success, hand, filteredPlayer, pageInfo) = await TryParseFilteredHistoryCallbackAsync(callbackQuery.Data!, cancellationToken);
            if (!success)
            {
                throw new ArgumentException("Unable to parse callback data: "+callbackQuery.Data, nameof(callbackQuery));
            }
            var ids = callbackQuery.Message!.GetTelegramIds();
            var games = await _gameRepository.GetGamesForBothAsync(hand.Id, filteredPlayer, pageInfo, default);
            var chatLanguage = await _chatService.GetChatLanguage(ids.ChatId);
            var text = await GenerateHeaderAsync(player, hand, filteredPlayer, pageInfo);
            text += GenerateGamesListMessage(games, hand, CultureInfoHelper.GetCultureInfo(hand, chatLanguage), null);
            await PushPagedMessage(text, hand, filteredPlayer, pageInfo, ids, callbackQuery.Message, cancellationToken);
        }

        /// <summary>
        /// Accepts getHistory_{handId} or getHistory_{handId}_{page}. For example,
        /// "getHistory_42_3" gives hand 42 and page 3, while "getHistory_42" gives a default
        /// PageInfo. On failure the other tuple members are null, so callers must check success
        /// first.
        /// </summary>
        internal async Task<(bool success, HandModel hand, PageInfo pageInfo)> TryParseHistoryCallbackAsync(string data)
        {
            string[] parts = data.Split('_');
            // Two or three segments only. "getHistory_42_3_x" and the bare "getHistory" are both
            // rejected before any database lookup.
            if (parts.Length < 2 || parts.Length > 3 || !GET_HISTORY.Equals(parts[0], StringComparison.Ordinal))
            {
                return (false, null!, null!);
            }

            // The page is checked before the hand, so malformed page data never costs a database
            // query.
            if (!TryParsePageNumber(parts, 2, out var pageInfo))
            {
                return (false, null!, null!);
            }

            var hand = await ResolveHandAsync(parts[1]);
            if (hand is null)
            {
                return (false, null!, null!);
            }

            return (true, hand, pageInfo);
        }

        /// <summary>
        /// Text that is not an integer yields null without a query. A hand id that is not found
        /// also yields null, because HandNotFoundException is caught.
        /// </summary>
        private async Task<HandModel?> ResolveHandAsync(string value)
        {
            try
            {
                return int.TryParse(value, out var handId) ? await _database.GetHandAsync(handId, true) : null;
            }
            catch (HandNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// If parts holds exactly pagePosition elements, the optional page segment is absent and a
        /// default PageInfo is used. Any present segment must parse as an int. The value is not
        /// range-checked here, so "0" or "-5" is accepted as CurrentPage.
        /// </summary>
        private static bool TryParsePageNumber(string[] parts, int pagePosition, out PageInfo? pageInfo)
        {
            if (parts.Length == pagePosition)
            {
                pageInfo = new PageInfo();
                return true;
            }
            if (int.TryParse(parts[pagePosition], out var page))
            {
                pageInfo = new PageInfo { CurrentPage = page };
                return true;
            }
            pageInfo = null;
            return false;
        }

        /// <summary>
        /// Callback data has the form getFilteredHistory_{handId}_{playerId}[_{page}].
        /// </summary>
        internal async Task<(bool success, HandModel hand, PlayerModel filteredPlayer, PageInfo pageInfo)> TryParseFilteredHistoryCallbackAsync(string data, CancellationToken cancellationToken = default)
        {
            // Needs three or four segments. For example, "getFilteredHistory_42_7_2" gives hand
            // 42, player 7 and page 2. The page, hand and player are resolved in that order, each
            // only after the previous one succeeded.
            string[] parts = data.Split('_');
            if (parts.Length < 3 || parts.Length > 4 || !GET_FILTERED_HISTORY.Equals(parts[0], StringComparison.Ordinal))
            {
                return (false, null!, null!, null!);
            }

            if (!TryParsePageNumber(parts, 3, out var pageInfo))
            {
                return (false, null!, null!, null!);
            }

            var hand = await ResolveHandAsync(parts[1]);
            if (hand is null)
            {
                return (false, null!, null!, null!);
            }

            var player = await ResolvePlayerAsync(parts[2], cancellationToken);
            if (player is null)
            {
                return (false, null!, null!, null!);
            }

            return (true, hand, player, pageInfo);
        }

        /// <summary>
        /// Text that is not an integer yields null without a query. Otherwise the caller treats a
        /// null result from GetPlayerAsync as a parse failure.
        /// </summary>
        private async Task<PlayerModel?> ResolvePlayerAsync(string value, CancellationToken cancellationToken = default)
            => int.TryParse(value, out var playerId)
                ? await _playerService.GetPlayerAsync(playerId, cancellationToken: cancellationToken)
                : null;

        /// <summary>
        /// Appends page navigation text and builds the page keyboard. It then delivers the result
        /// in one of three ways: it edits when any message id is known, sends through the ephemeral
        /// messenger in a group or supergroup, and otherwise sends a personal message to
        /// ids.ChatId.
        /// </summary>
        private async Task PushPagedMessage(string text, HandModel hand, PlayerModel? filteredPlayer, PageInfo pageInfo, TelegramIds ids, Message? sourceMessage, CancellationToken cancellationToken)
        {
            text = Pager.AppendNavigationInfo(Translation(), text, pageInfo);
            // These bases match the prefix formats the two TryParse methods accept before their
            // optional trailing page segment. The filtered form also carries the player id.
            var inlineKeyboardMarkup = filteredPlayer == null
                ? pageInfo.CreatePagination($"{GET_HISTORY}_{hand.Id}")
                : pageInfo.CreatePagination($"{GET_FILTERED_HISTORY}_{hand.Id}_{filteredPlayer.Id}");

            // False when there is no source message, as in ShowHandHistoryAsync or the filtered
            // view.
            bool isChatContext = sourceMessage?.Chat.Type is ChatType.Group or ChatType.Supergroup;

            // An existing message always wins: navigation callbacks carry the message id, so pages
            // are edited in place rather than posted again.
            if (ids.MessageId != null || ids.EphemeralMessageId != null)
            {
                // The receiver falls back from the explicit receiver id, to the source message's
                // sender, to the chat id.
                await _ephemeralMessenger.EditAsync(
                    ids.ChatId,
                    ids.MessageId,
                    ids.ReceiverUserId ?? sourceMessage?.From?.Id ?? ids.ChatId,
                    ids.EphemeralMessageId,
                    text,
                    cancellationToken,
                    replyMarkup: inlineKeyboardMarkup,
                    topicId: ids.TopicId
                );
                return;
            }
            if (isChatContext)
            {
                // In groups the reply goes through the ephemeral messenger. The VisibleWithNotice
                // fallback keeps it visible when an ephemeral delivery is not possible.
                await _ephemeralMessenger.SendAsync(sourceMessage!, text, EphemeralFallback.VisibleWithNotice, cancellationToken, replyMarkup: inlineKeyboardMarkup);
                return;
            }

            await SafeRespondPersonalMessage(_botClient, ids.ChatId, text, cancellationToken, inlineKeyboardMarkup);
        }

        /// <summary>
        /// Picks the whois target by precedence: a mention in the entity at index 1, then an id
        /// between '~' marks, then the author of the replied-to message, and finally the chat's
        /// last message player. The result may be null.
        /// </summary>
        private async Task<PlayerModel?> GetWhoisTargetAsync(Message message, CancellationToken cancellationToken = default)
        {
            // Index 1 is read when there is more than one entity. The parser returns a hand, and
            // its player is fetched separately.
            if (message.Entities.Length > 1)
            {
                var hand = await _playerEntityParser.ParsePlayerAsync(message, 1);
                if (hand != null)
                {
                    // A hand found by @username comes without its player, so the player is read by id.
                    return await _playerService.GetPlayerAsync(hand.PlayerId, cancellationToken: cancellationToken);
                }
            }
            // For example, "/whois ~15~" splits into three parts and targets player 15. "/whois
            // ~15" gives only two parts and falls through to the next rule.
            var str = message.Text!.Split('~')!;
            if (str.Length > 2 && int.TryParse(str[1], out var playerId))
            {
                return await _playerService.GetPlayerAsync(playerId, false, cancellationToken: cancellationToken);
            }
            if (message.GetReplyToMessage() != null)
            {
                // The author of the replied-to message is resolved, and a player record is created
                // for them if none exists yet.
                return await message.GetReplyToMessage()!.From!.GetOrCreatePlayerAsync(_database, message.Chat.Id, cancellationToken);
            }
            // Last resort, which is null when the chat has no stored info.
            return (await _chatService.GetChatInfoAsync(message.Chat.Id))?.LastMessagePlayer;
        }

        /// <summary>
        /// Appends the weak-hand note once if any listed game involves a weak hand, in the same
        /// culture as the list.
        /// </summary>
        internal string GenerateGamesListMessage(List<GameModel> games, HandModel hand, CultureInfo? cultureInfo, ImportModel? import)
        {
            string result = GenerateGamesList(games, hand, cultureInfo, import);
            if (games.ContainsWeakHand())
            {
                var translation = Translation(cultureInfo);
                result += translation.NewLine + translation.Weak_hand_Note;
            }
            return result;
        }

        /// <summary>
        /// Renders the games grouped under day headers and places the import record among them. The
        /// thread culture is swapped for the duration so that the {lastDate:d} headers and the
        /// numbers formatted by string.Format follow the chosen culture. The old culture is put
        /// back before returning.
        /// </summary>
        private string GenerateGamesList(List<GameModel> games, HandModel hand, CultureInfo? cultureInfo, ImportModel? import)
        {
            var oldCultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = cultureInfo ?? CurrentCultureInfo;
            var translation = Translation(cultureInfo);
            var result = string.Empty;
            // The MaxValue sentinel makes the first dated game always print a header and lets the
            // import check pass before any date is seen.
            DateTime lastDate = DateTime.MaxValue.Date;
            foreach (var gameModel in games)
            {
                // Worked example: games on days 10 and 8, and an import on day 9. Day 10 fails the
                // check because 9 >= 10 is false. Day 8 passes, so the import text goes between
                // them. With newest-first input, this places the import by date. A null
                // ConfirmDate makes the lifted comparison false.
                if (import != null && lastDate > import.Date && import.Date >= gameModel.ConfirmDate)
                {
                    // The sentinel is reset because the import text printed its own date header.
                    // The next game must then print its day again, even if it is the same day as
                    // the previous game.
                    lastDate = DateTime.MaxValue.Date;
                    result += GetImportText(import, translation);
                    import = null;
                }

                string content;
                string name;
                decimal opponentScore, yourScore;
                string? yourRating, opponentRating;
                string gameIcon;
                // Picks the side the shown hand played, so that "your" values come from it and the
                // opponent link points to the other hand. The else branch treats the hand as
                // player 2.
                if (gameModel.PlayerHand1Id == hand.Id)
                {
                    content = translation.MyInfo_you;
                    name = gameModel.PlayerHand2.ToHistoryLink(BotName);
                    yourScore = gameModel.Score1;
                    opponentScore = gameModel.Score2;
                    // The ratings shown are after the game, as start plus delta. For example, a
                    // start of 1500 with a delta of -12 shows 1488 together with the -12.
                    yourRating = Helper.FormatPlayerRating(gameModel.StartRatingPlayer1 + gameModel.RatingDelta1, gameModel.RatingDelta1, gameModel.PlayerHand1.IsExternal, false);
                    opponentRating = Helper.FormatPlayerRating(gameModel.StartRatingPlayer2 + gameModel.RatingDelta2, gameModel.RatingDelta2, gameModel.PlayerHand2.IsExternal, false);
                    gameIcon = CreateGameIcon(gameModel.Score1, gameModel.Score2, gameModel.RatingDelta1);
                }
                else
                {
                    content = translation.MyInfo_you;
                    name = gameModel.PlayerHand1.ToHistoryLink(BotName);
                    yourScore = gameModel.Score2;
                    opponentScore = gameModel.Score1;
                    yourRating = Helper.FormatPlayerRating(gameModel.StartRatingPlayer2 + gameModel.RatingDelta2, gameModel.RatingDelta2, gameModel.PlayerHand2.IsExternal, false);
                    opponentRating = Helper.FormatPlayerRating(gameModel.StartRatingPlayer1 + gameModel.RatingDelta1, gameModel.RatingDelta1, gameModel.PlayerHand1.IsExternal, false);
                    gameIcon = CreateGameIcon(gameModel.Score2, gameModel.Score1, gameModel.RatingDelta2);
                }

                // A new day header appears only when the confirm day changes. Games with no
                // confirm date join the current group without a header.
                if (gameModel.ConfirmDate != null && gameModel.ConfirmDate.Value.Date != lastDate.Date)
                {
                    lastDate = gameModel.ConfirmDate!.Value;
                    result += $"\n{lastDate:d}:\n";
                }

                // Both templates take the same seven arguments in this order, so a translation
                // must keep the placeholders {0} to {6} aligned with them.
                result += string.Format(gameModel.IsQualifying ? translation.MyInfo_qualifying_game : translation.MyInfo_game,
                    content, name, yourScore, opponentScore, yourRating, opponentRating, gameIcon);
            }

            // An import older than every listed game, or an import on a page with no games, still
            // appears at the end.
            if (import != null)
            {
                result += GetImportText(import, translation);
            }
            Thread.CurrentThread.CurrentCulture = oldCultureInfo;
            return result;
        }

        /// <summary>
        /// Renders the import as its own dated entry, giving the external rating, its system, the
        /// resulting rating and the bot's rating name.
        /// </summary>
        private string GetImportText(ImportModel import, TranslationBase translation)
        {
            var result = $"\n{import.Date.Date:d}:\n";
            result += string.Format(translation.MyInfo_import_record,
                import.ExternalRating, import.RatingSystem, import.NewRating, RatingName);
            return result;
        }

        /// <summary>
        /// Assembles the header notes in a fixed order: the weak-hand note, then the qualification
        /// or rank note, then either the joint-games and record notes (unfiltered) or a "filtered
        /// by" line. The viewer player is only used for the joint-games note.
        /// </summary>
        internal async Task<string> GenerateHeaderAsync(PlayerModel player, HandModel targetHand, PlayerModel? filteredPlayer, PageInfo pageInfo)
        {
            var translation = Translation();
            var otherHandRating = GenerateOtherRatingsLinks(targetHand.Player, targetHand.HandType);
            var ratingTypeDescription = GenerateRatingTypeDescription(targetHand.HandType);
            ratingTypeDescription += GenerateQualificationNoteOrRankDescription(targetHand, translation, pageInfo);
            if (filteredPlayer == null)
            {
                ratingTypeDescription += await GenerateJointNoteAsync(player, targetHand, translation, pageInfo);
                ratingTypeDescription += await GenerateRatingRecordNoteAsync(targetHand, translation, pageInfo);
            }
            else
            {
                ratingTypeDescription += string.Format(translation.MyInfo_header_Filtered_by, filteredPlayer.ToUserLink());
            }
            return GenerateHeader(targetHand, otherHandRating, ratingTypeDescription, filteredPlayer != null, translation, pageInfo);
        }

        /// <summary>
        /// The games count comes from pageInfo.TotalItems. A hand with no games uses the no-games
        /// template, which takes no count.
        /// </summary>
        private string GenerateHeader(HandModel hand, string otherHandRating, string additionalNote, bool isFiltered, TranslationBase translation, PageInfo pageInfo)
        {
            var userLink = hand.ToUserLink();
            if (!string.IsNullOrEmpty(hand.TelegramUsername))
            {
                userLink += string.Format(translation.Top_alternative_username, hand.TelegramUsername);
            }
            if (hand.Games <= 0)
            {
                return string.Format(translation.MyInfo_header_no_games, userLink, hand.Rating, otherHandRating, additionalNote, RatingName);
            }
            var gamesCountText = pageInfo.TotalItems.ToString();
            // For example, with Games = 50 and TotalItems = 42, the header shows "42" plus 8
            // imported games. This is skipped for filtered views, where TotalItems counts only the
            // shared games.
            if (hand.Games > pageInfo.TotalItems && !isFiltered)
            {
                gamesCountText += string.Format(translation.MyInfo_header_imported_games, hand.Games - pageInfo.TotalItems);
            }
			return string.Format(translation.MyInfo_header, userLink, hand.Rating, gamesCountText, translation.Top_games, otherHandRating, additionalNote, RatingName);

        }

        /// <summary>
        /// Shown only on page 1, and only when the viewer is not similar to the hand's owner. The
        /// hand and viewer ids go into the template with BotName, and the count picks the
        /// nominative, plural or genitive word forms through NumDeclension.
        /// </summary>
        private async Task<string> GenerateJointNoteAsync(PlayerModel player, HandModel targetHand, TranslationBase translation, PageInfo pageInfo)
        {
            var result = string.Empty;
            if (pageInfo.CurrentPage == 1 && !player.SimilarTo(targetHand.Player))
            {
                int gamesCount = await _gameRepository.GetGamesCountForBothAsync(targetHand.Id, player);
                if (gamesCount > 0)
                {
                    result += string.Format(translation.MyInfo_Joint_games, BotName, targetHand.Id, player.Id, gamesCount,
                        Helper.NumDeclension(gamesCount, translation.joint_nominative, translation.joint_plural, translation.joint_genitive),
                        Helper.NumDeclension(gamesCount, translation.game_nominative, translation.game_plural, translation.game_genitive)
                    );
                }
                else
                {
                    result += translation.MyInfo_No_Joint_games;
                }
            }
            return result;
        }

        /// <summary>
        /// Shown only on page 1 and only for qualified hands. With no stored record, it is empty.
        /// Formatting with CurrentCultureInfo controls how the record date and rating appear.
        /// </summary>
        private async Task<string> GenerateRatingRecordNoteAsync(HandModel hand, TranslationBase translation, PageInfo pageInfo)
        {
            if (pageInfo.CurrentPage != 1 || hand.IsNotQualified())
            {
                return string.Empty;
            }
            var ratingPoint = await _playerService.GetRatingRecordAsync(hand.PlayerId, hand.HandType, default);
            if (ratingPoint == null)
            {
                return string.Empty;
            }
            return string.Format(CurrentCultureInfo, translation.MyInfo_record, ratingPoint.Rating, RatingName, ratingPoint.Date);
        }

        /// <summary>
        /// An unqualified hand shows its progress as QualificationPoints of EloQualificationPoints
        /// on every page. It is labelled inactive if the hand is rated and unrated otherwise. A
        /// qualified hand shows its rank only on page 1.
        /// </summary>
        private string GenerateQualificationNoteOrRankDescription(HandModel hand, TranslationBase translation, PageInfo pageInfo)
        {
            string result = string.Empty;
            if (hand.IsNotQualified())
            {
                result += string.Format(translation.MyInfo_qualification_points,
                    hand.IsRated ? translation.MyInfo_inactive : translation.MyInfo_unrated,
                    BotName, hand.QualificationPoints, AldenoConfiguration.EloQualificationPoints);
            }
            else if (pageInfo.CurrentPage == 1)
            {
                var rankDescription = RankMapper.GetRatingDescription(hand.Rating, translation, _botSettings.RankRatingMap, _botSettings.GetRankDescription);
                result += string.Format(translation.Rank_template, BotName, rankDescription);
            }
            return result;
        }

        internal string GenerateOtherRatingsLinks(PlayerModel player, HandType currentRatingType)
        {
            // For example, viewing a Main hand looks for a Weak hand that has games, and links it
            // under the weak-hand label with its rating.
            var alternateType = currentRatingType == HandType.Main ? HandType.Weak : HandType.Main;
            // Only an alternate hand with at least one game gets a link. Main and Weak map to
            // each other, and any other type maps to Main.
            var alternateHand = player.Hands.FirstOrDefault(h => h.HandType == alternateType && h.Games > 0);
            var result = "";

            if (alternateHand is not null)
            {
                var t = Translation();
                var alternativeHandText = alternateType == HandType.Main ? t.Label_main_hand : t.Label_weak_hand;
                var alternateHandLink = alternateHand.ToHistoryLink(BotName, alternativeHandText, false);
                result = string.Format(t.MyInfo_another_rating_link, alternateHandLink, alternateHand.Rating, RatingName);
            }

            return result;
        }

        /// <summary>
        /// Only Weak hands get a description. Every other type yields an empty string, so the
        /// header is unchanged for them.
        /// </summary>
        internal string GenerateRatingTypeDescription(HandType currentRatingType)
        {
            return currentRatingType switch
            {
                HandType.Weak => Translation().Weak_hand_Note,
                _ => ""
            };
        }

        /// <summary>
        /// Builds an outcome icon followed by a rating-direction icon. The callers pass the shown
        /// hand's score and delta first. For example, a 3 to 1 result with a delta of +8 gives win
        /// plus up, and a 2 to 2 result with a delta of -3 gives equal plus down.
        /// </summary>
        private string CreateGameIcon(decimal score1, decimal score2, int ratingDelta1)
        {
            string result;
            if (score1 > score2)
            {
                result = Translation().IconGameWin;
            }
            else
            {
                result = score1 < score2 ? Translation().IconGameLose : Translation().IconGameEqual;
            }

            if (ratingDelta1 > 0)
            {
                result += Translation().IconRatingUp;
            }
            else if (ratingDelta1 < 0)
            {
                result += Translation().IconRatingDown;
            }
            else
            {
                result += Translation().IconRatingZero;
            }
            return result;
        }
    }
}
