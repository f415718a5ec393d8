/*
 * Runs the Telegram bot's leaderboard ("top") flow: a /top in a group answers with that chat's
 * ranking, while in a private chat the player picks a chat, then a time interval, then pages
 * through the ranking. Each step after the first arrives as a callback whose data is one of the
 * three prefixes below, followed by underscore-separated chat id, interval or page values. Inline
 * keyboards built here carry those values forward, so the chat list page survives a "back" press.
 * Setting a location runs as a dialog: a prompt is registered, and the shared location completes
 * it and reopens the chat list.
 */
using System.Linq;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Commands.Models;
using ALDENO.Configuration;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Pagination;
using ALDENO.Services;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;
using ALDENO.Types;
using ALDENO.Types.ApiResponses;

namespace ALDENO.Actions;

using NetTopologySuite.Geometries;
using Telegram.Bot.Types.Enums;
using Geometry = NetTopologySuite.Geometries.Geometry;

public class TopAction : ActionsBase
{
    private readonly ILogger<TopAction> _logger;
    private readonly ITopRepository _topRepository;
    private readonly ITelegramBotClient _telegramClient;
    private readonly IChatService _chatService;
    private readonly IPlayerService _playerService;
    private readonly IGeocoding _geocoding;
    private readonly Dialog _dialog;
    private readonly GameMessageGenerator _gameMessageGenerator;

    public TopAction(ILogger<TopAction> logger, IDbService database, BotSettings botSettings,
        ITopRepository topRepository, ITelegramBotClient telegramClient, IChatService chatService,
        IPlayerService playerService, IGeocoding geocoding, Dialog dialog, GameMessageGenerator gameMessageGenerator)
        : base(logger, database, botSettings)
    {
        _logger = logger;
        _topRepository = topRepository;
        _telegramClient = telegramClient;
        _chatService = chatService;
        _playerService = playerService;
        _geocoding = geocoding;
        _dialog = dialog;
        _gameMessageGenerator = gameMessageGenerator;
    }

    /// <summary>
    /// Callback prefixes. Formats are "selectChatTopInterval_{chatId}_{page}",
    /// "GetPagedChats_{page}" and "getPagedTop_{chatId}_{interval}" with an optional trailing page;
    /// a chat id of -1 means all chats.
    /// </summary>
    public const string SELECT_CHAT = "selectChatTopInterval";
    public const string NAVIGATE_CHATS = "GetPagedChats";
    public const string NAVIGATE = "getPagedTop";

    /// <summary>
    /// Entry point for the /top text command; an incomplete command is only logged and gets no
    /// reply.
    /// </summary>
    public async Task TopListAsync(
        Message message,
        PlayerModel player,
        TopCommandData command,
        CancellationToken cancellationToken)
    {
        if (command.IsFull() == false)
        {
            _logger.LogWarning("Wrong /top command.");

            return;
        }
        
        // In a private chat there is no chat to rank, so the player is sent the chat picker
        // instead.
        var isPrivateMode = message.Chat.Type == ChatType.Private;
        if (isPrivateMode)
        {
            await AskChatAsync(player, cancellationToken: cancellationToken);
            return;
        }
        
        // The group reply is a single page sized by the command's limit; no pagination keyboard is
        // attached here, so the returned page info is discarded.
        var pageInfo = new PageInfo
        {
            PageSize = command.Limit
        };
        string text;
        if (command.Type == TopInterval.Full)
        {
            (text, _) = await GenerateFullTopAsync(message, command, isPrivateMode, player, pageInfo, cancellationToken);
        }
        else
        {
            (text, _) = await GenerateActiveTopAsync(message, command, isPrivateMode, player, pageInfo, cancellationToken);
        }
        
        // The reply goes to the same chat and topic and is split into several messages when the
        // text is too long for one.
        await _telegramClient.RespondInChatDivided(
            message.Chat.Id,
            message.GetTopicId(),
            text,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Sends the first page of the chat picker to the player's private chat, optionally deleting an
    /// older message in the background.
    /// </summary>
    public async Task AskChatAsync(PlayerModel player, TelegramIds? messageToRemove = null, CancellationToken cancellationToken = default)
    {
        if (messageToRemove is not null)
        {
            // Deletion is queued with AddDeferred rather than awaited, so a failed removal does
            // not hold up the new message.
            AddDeferred(_telegramClient.TryRemoveMessage(_logger, messageToRemove.Value, cancellationToken));
        }

        PageInfo pageInfo = new()
        {
            PageSize = _botSettings.Configuration.TopLimitChats
        };
        var (text, keyboard) = await GetAskChatMessageTextAsync(player, pageInfo);

        await _telegramClient.SendMessage(
            player.TelegramUserId,
            text,
            ParseMode.Html,
            replyMarkup: keyboard,
            linkPreviewOptions: LinkPreviewOptions.Disabled,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Callback variant: re-renders the chat picker for the requested page by editing the message
    /// that holds the buttons.
    /// </summary>
    public async Task AskChatAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        PageInfo pageInfo = ParseChatsPageInfo(callbackQuery);

        var (text, keyboard) = await GetAskChatMessageTextAsync(player, pageInfo);

        var ids = callbackQuery.Message.GetTelegramIds();
        await _telegramClient.SafeEditMessageText(
            _logger,
            (ChatId)ids.ChatId,
            ids.MessageId!.Value,
            text,
            ParseMode.Html,
            linkPreviewOptions: new LinkPreviewOptions
            {
                IsDisabled = false
            },
            replyMarkup: keyboard,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Reads the page from "GetPagedChats_{page}" callback data and keeps the configured chat page
    /// size.
    /// </summary>
    private PageInfo ParseChatsPageInfo(CallbackQuery callbackQuery)
    {
        if (Helper.TryParseCallbackLink(callbackQuery.Data, NAVIGATE_CHATS, out int page))
        {
            return new PageInfo
            {
                PageSize = _botSettings.Configuration.TopLimitChats,
                CurrentPage = page,
            };
        }

        // Anything else is a routing error, surfaced as an exception rather than a silent default
        // page.
        throw new ArgumentException("Unable to parse callback data: " + callbackQuery.Data, nameof(callbackQuery));
    }

    /// <summary>
    /// Starts the location dialog: removes the triggering message, shows a one-time reply keyboard
    /// with a location-request button, and registers the prompt with the dialog service.
    /// </summary>
    public async Task AskPlayerLocationAsync(
        Message message,
        PlayerModel player,
        CancellationToken cancellationToken)
    {
        var translation = Translation();
        AddDeferred(_telegramClient.TryRemoveMessage(_logger, message, cancellationToken));

        var keyboard = new ReplyKeyboardMarkup(true)
        {
            OneTimeKeyboard = true
        }
        .AddButton(KeyboardButton.WithRequestLocation(translation.Top_Button_Location_set));

        var text = translation.Top_Location_Set_message + translation.Dialog_cancel_advice;
        var newLocationMessage = await _telegramClient.SendMessage(
            player.TelegramUserId,
            text,
            ParseMode.Html,
            replyMarkup: keyboard,
            cancellationToken: cancellationToken);

        // DialogRespondId records the prompt's message id so UpdatePlayerLocationAsync can delete
        // it later; the initiator is the player's Telegram user id, which must be set.
        var newLocationCommand = new LocationCommandData
        {
            PlayerId = player.Id,
            Command = "/location",
            DialogRespondId = newLocationMessage.Id,
            InitiatorId = player.TelegramUserId!.Value
        };

        await _dialog.UpdateAsync(
            newLocationMessage.GetTelegramIds(),
            newLocationMessage.Id,
            newLocationCommand,
            player.Id);
    }

    /// <summary>
    /// Completes the location dialog started by AskPlayerLocationAsync, then shows the chat picker,
    /// which now can display the new location.
    /// </summary>
    public async Task UpdatePlayerLocationAsync(
        Message message,
        PlayerModel player,
        LocationCommandData model,
        CancellationToken cancellationToken)
    {
        // The prompt was sent to the player's private chat, so its id is rebuilt from the player's
        // user id and the stored DialogRespondId.
        AddDeferred(_telegramClient.TryRemoveMessage(
            _logger,
            new TelegramIds(player.TelegramUserId!.Value, model.DialogRespondId),
            cancellationToken));

        // A message without a location yields no point; the player is asked again rather than the
        // dialog failing.
        Point? point = Geocoding.CreatePoint(message.Location?.Longitude, message.Location?.Latitude);
        if (point is null)
        {
            await AskPlayerLocationAsync(message, player, cancellationToken);
            return;
        }

        var translation = Translation();
        // The player is replaced by the updated record so later steps see the new location.
        player = await _playerService.UpdatePlayerLocationAsync(
            player.Id,
            point,
            cancellationToken);

        // The confirmation carries ReplyKeyboardRemove to take away the one-time location
        // keyboard.
        var messageToRemove = await _telegramClient.SendMessage(
            message.Chat.Id,
            translation.Top_Location_was_set,
            ParseMode.None,
            replyMarkup: new ReplyKeyboardRemove(),
            cancellationToken: cancellationToken);

        // The dialog is keyed by the replied-to message when there is one, otherwise by the
        // incoming message itself.
        await _dialog.CompleteAsync(
            message.ReplyToMessage?.GetTelegramIds() ?? message.GetTelegramIds(),
            messageToRemove.Id,
            model,
            player.Id);

        await AskChatAsync(player, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Builds the chat picker text and keyboard: a header with the player's readable location, one
    /// button per ranked chat, pagination buttons and a navigation line.
    /// </summary>
    private async Task<(string Text, InlineKeyboardMarkup Keyboard)> GetAskChatMessageTextAsync(PlayerModel player, PageInfo pageInfo)
    {
        var translation = Translation();

        var text = translation.Top_Ask_chat;
        
        // An explicitly set location wins; otherwise the location of the player's last game is
        // used.
        var playerLocation = player.Location ?? player.LastGameLocation;
        if (playerLocation is not null)
        {
            var location = await _geocoding.GetReadableLocationAsync(
                playerLocation.Coordinate,
                player.LanguageCode ?? AldenoConfiguration.LanguageCode);

            text += string.Format(translation.Top_Ask_chat_Show_location, location);
        }
        else
        {
            text += translation.Top_Ask_chat_No_location;
        }

        // The repository returns the corrected pager, for example with the total page count, and
        // that replaces the requested one before pagination is rendered.
        var (topChats, pager) = await _topRepository.GetTopChatsAsync(player, pageInfo);
        pageInfo = pager;

        var chatMenu = GenerateChatList(topChats, pageInfo.CurrentPage, translation);
        var pagination = Pager.CreatePagination(pageInfo, NAVIGATE_CHATS);
        if (pagination is not null)
        {
            // Pagination rows go below the chat rows so the keyboard reads as list first, then
            // navigation.
            chatMenu.InlineKeyboard = chatMenu.InlineKeyboard.Concat(pagination.InlineKeyboard);
        }

        text = Pager.AppendNavigationInfo(translation, text + "\n", pageInfo);
        
        return (text, chatMenu);
    }

    /// <summary>
    /// Handles "selectChatTopInterval_{chatId}_{page}": edits the message to offer interval choices
    /// for that chat, keeping the page to return to.
    /// </summary>
    public async Task AskIntervalAsync(CallbackQuery callbackQuery, CancellationToken cancellationToken)
    {
        var translation = Translation();
        ParseChatIdPage(callbackQuery, SELECT_CHAT, out var chatId, out var page);
        var text = await GetAskIntervalTextFromRefreshedChatInfoAsync(translation, chatId, cancellationToken);

        InlineKeyboardMarkup buttons = GenerateIntervalButtons(chatId, page, translation);

        var ids = callbackQuery.Message.GetTelegramIds();
        await _telegramClient.SafeEditMessageText(
            _logger,
            (ChatId)ids.ChatId,
            ids.MessageId!.Value,
            text,
            ParseMode.Html,
            linkPreviewOptions: new LinkPreviewOptions
            {
                IsDisabled = false
            },
            replyMarkup: buttons,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Builds the interval prompt; for a real chat it first refreshes the stored title and link if
    /// they are older than ChatUpdateInterval.
    /// </summary>
    private async Task<string> GetAskIntervalTextFromRefreshedChatInfoAsync(TranslationBase translation, int chatId, CancellationToken cancellationToken)
    {
        // -1 is the "all chats" choice, which has no chat to name.
        if (chatId == -1)
        {
            return translation.Top_Ask_interval;
        }

        var chatInfo = await _chatService.GetChatInfoAsync(null, chatId);
        if (chatInfo.UpdateDate < DateTime.UtcNow - _botSettings.Configuration.ChatUpdateInterval)
        {
            _logger.LogTrace($"Refreshing chat information for {chatInfo}");
            try
            {
                // Fresh title and link are read from Telegram and saved; the saved record becomes
                // the one shown.
                var chat = await _telegramClient.GetChat(chatInfo.TelegramChatId, cancellationToken: cancellationToken);

                chatInfo = await _chatService.UpdateChatAsync(chatId, chat.Title, chat.GetChatUrl());
            }
            catch (Exception ex)
            {
                _logger.LogError($"Unable to resolve chat {chatInfo}: {ex.Message}");
                // When Telegram cannot resolve the chat, the stored name and link are cleared, but
                // this reply still uses the info loaded before the refresh.
                await _chatService.UpdateChatAsync(chatId, null, null);
            }
        }

        return string.Format(translation.Top_Ask_interval_in_chat, chatInfo.ChatLink.CreateChatLink(chatInfo.Name));
    }

    /// <summary>
    /// Handles "getPagedTop" callbacks: renders the chosen interval's ranking for one page in
    /// private mode and edits the message with pagination for the same chat and interval.
    /// </summary>
    public async Task NavigateThroughTopAsync(
        CallbackQuery callbackQuery,
        PlayerModel player,
        CancellationToken cancellationToken)
    {
        if (TryParseCommandCallback(callbackQuery.Data, out var command, out var pageInfo) == false)
        {
            throw new ArgumentException("Unable to parse callback data: " + callbackQuery.Data, nameof(callbackQuery));
        }

        var ids = callbackQuery.Message.GetTelegramIds();
        // Callbacks only come from the private flow, so player highlighting is always on here.
        const bool isPersonalMode = true;
        string text;
        (text, pageInfo) = command.Type == TopInterval.Full
            ? await GenerateFullTopAsync(callbackQuery.Message, command, isPersonalMode, player, pageInfo, cancellationToken)
            : await GenerateActiveTopAsync(callbackQuery.Message, command, isPersonalMode, player, pageInfo, cancellationToken);

        // Pagination links reuse the chat and interval prefix so each page button keeps the same
        // selection.
        var markup = Pager.CreatePagination(pageInfo, GetChatIntervalLink(command.TargetChatId, command.Type));
        text = Pager.AppendNavigationInfo(Translation(), text, pageInfo);

        await _telegramClient.SafeEditMessageText(
            _logger,
            (ChatId)ids.ChatId,
            ids.MessageId!.Value,
            text,
            ParseMode.Html,
            linkPreviewOptions: LinkPreviewOptions.Disabled,
            replyMarkup: markup,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Accepts both callback shapes: with a page, from pagination, or without one, from the
    /// interval buttons, where page 1 is assumed.
    /// </summary>
    private bool TryParseCommandCallback(
        string? data,
        out TopCommandData? command,
        out PageInfo? pageInfo)
    {
        pageInfo = null;
        command = null;

        // The three-value form is tried first; trying the two-value form first could accept data
        // that also carries a page.
        if (Helper.TryParseCallbackLink(data, NAVIGATE, out int chatId, out TopInterval interval, out int page) == false)
        {
            if (Helper.TryParseCallbackLink(data, NAVIGATE, out chatId, out interval))
            {
                page = 1;
            }
            else
            {
                return false;
            }
        }

        // Both the command limit and the page size come from TopLimitInChat, so private pages
        // match the group list length.
        command = new TopCommandData(_botSettings.Configuration)
        {
            Command = "/top",
            TargetChatId = chatId,
            Type = interval,
            Limit = _botSettings.Configuration.TopLimitInChat,
        };

        pageInfo = new PageInfo
        {
            CurrentPage = page,
            PageSize = _botSettings.Configuration.TopLimitInChat,
        };

        return true;
    }

    /// <summary>
    /// Parses "{prefix}_{chatId}_{page}" and throws ArgumentException on any mismatch, so bad
    /// callbacks never reach the handlers.
    /// </summary>
    private static void ParseChatIdPage(CallbackQuery callbackQuery, string prefix, out int chatId, out int page)
    {
        if (Helper.TryParseCallbackLink(callbackQuery.Data, prefix, out chatId, out page) == false)
        {
            throw new ArgumentException(
                "Unable to parse callback data: " + callbackQuery.Data,
                nameof(callbackQuery));
        }
    }

    /// <summary>
    /// Builds the chat picker keyboard: an "all chats" row first, then one row per chat, each
    /// button carrying the current page so the interval screen can return to it.
    /// </summary>
    internal static InlineKeyboardMarkup GenerateChatList(
        IEnumerable<TopChats> chats,
        int currentPage,
        TranslationBase translation)
    {
        var buttonList = new List<InlineKeyboardButton[]>
        {
            new InlineKeyboardButton[]
            {
                new(translation.Top_Button_All_chats)
                {
                    // With no chat id the link becomes "selectChatTopInterval_-1_{page}", the
                    // all-chats choice.
                    CallbackData = GetChatLink(pageBack: currentPage)
                }
            }
        };
        
        foreach (var chat in chats)
        {
            buttonList.Add(
                [
                    new InlineKeyboardButton(GenerateChatButtonText(translation, chat))
                        { CallbackData = GetChatLink(chat.ChatId, currentPage) }
                ]);
        }

        return new InlineKeyboardMarkup(buttonList)
        {
        };
    }
    
    /// <summary>
    /// Button label is "{name} ({distance}{games})", with the name shortened so the whole label
    /// stays near 40 characters.
    /// </summary>
    private static string GenerateChatButtonText(TranslationBase translation, TopChats chat)
    {
        string distanceString = string.Empty;
        if (chat.Distance is not null)
        {
            // Distance is divided by 1000 and labelled km: under 100000 it keeps one decimal
            // (12345 gives "12.3 km, "), otherwise none (250000 gives "250 km, ").
            distanceString = chat.Distance < 100000.0
                ? $"{chat.Distance / 1000:0.#} {translation.km}, "
                : $"{chat.Distance / 1000:0} {translation.km}, ";
        }

        var gamesString = $"{chat.TotalGames} " +
                          $"{Helper.NumDeclension(chat.TotalGames, translation.game_nominative, translation.game_plural, translation.game_genitive)}";
        // When the player has played in that chat, their own count is prefixed, for example "5/12
        // games".
        if (chat.TotalPlayerGames > 0)
        {
            gamesString = $"{chat.TotalPlayerGames}/{gamesString}";
        }

        var suffix = $"({distanceString}{gamesString})";
        var name = GenerateName();

        return $"{name} {suffix}";

        // The suffix is built first because its length sets how much of the name fits.
        string GenerateName() => Truncate(chat.ChatName, suffix.Length);

        // With suffix "(12.3 km, 5/12 games)" of 21 characters the limit is 19, so a 25-character
        // name becomes its first 19 characters plus "..."; a null name becomes "...".
        static string Truncate(string name, int extraChars)
        {
            if (name is null)
            {
                return "...";
            }

            const int characterThreshold = 40;
            var limit = characterThreshold - extraChars;
            if (name.Length > limit)
            {
                return name.Substring(0, limit) + "...";
            }

            return name;
        }
    }

    /// <summary>
    /// Interval keyboard: the full ranking alone, then yearly/monthly, weekly/daily, and a back
    /// button to the chat list page the player came from.
    /// </summary>
    private static InlineKeyboardMarkup GenerateIntervalButtons(
        int? chatId,
        int pageBack,
        TranslationBase translation)
    {
        return new InlineKeyboardMarkup(new[]
        {
            new InlineKeyboardButton[]
            {
                new(translation.Top_Button_All_rated)
                {
                    CallbackData = GetChatIntervalLink(chatId, TopInterval.Full)
                }
            },
            new InlineKeyboardButton[]
            {
                new(string.Format(translation.Top_Button_Active_template, translation.Top_yearly))
                {
                    CallbackData = GetChatIntervalLink(chatId, TopInterval.Yearly)
                },
                new(string.Format(translation.Top_Button_Active_template, translation.Top_monthly))
                {
                    CallbackData = GetChatIntervalLink(chatId, TopInterval.Monthly)
                }
            },
            new InlineKeyboardButton[]
            {
                new(string.Format(translation.Top_Button_Active_template, translation.Top_weekly))
                {
                    CallbackData = GetChatIntervalLink(chatId, TopInterval.Weekly)
                },
                new(string.Format(translation.Top_Button_Active_template, translation.Top_day))
                {
                    CallbackData = GetChatIntervalLink(chatId, TopInterval.Daily)
                }
            },
            new InlineKeyboardButton[]
            {
                new(translation.Settings_Action_Back_to_chat_list)
                {
                    CallbackData = GetChatsPageLink(pageBack)
                }
            }
        });
    }

    private static string GetChatsPageLink(int page) => $"{NAVIGATE_CHATS}_{page}";

    /// <summary>
    /// Example: chat 42 and Weekly give "getPagedTop_42_Weekly"; a null chat gives
    /// "getPagedTop_-1_Weekly". The interval is written as its enum name.
    /// </summary>
    private static string GetChatIntervalLink(int? chatId, TopInterval interval) => $"{NAVIGATE}_{chatId ?? -1}_{interval}";

    /// <summary>
    /// Called with no arguments this yields "selectChatTopInterval_-1_1".
    /// </summary>
    private static string GetChatLink(int? chatId = null, int pageBack = 1) => $"{SELECT_CHAT}_{chatId ?? -1}_{pageBack}";
    
    /// <summary>
    /// All-time ranking. In private mode the target chat is looked up and the player is passed so
    /// their positions come back; a missing chat passes a null Telegram id. In group mode the
    /// current chat is ranked with no player.
    /// </summary>
    private async Task<(string Text, PageInfo? PageInfo)> GenerateFullTopAsync(
        Message message,
        TopCommandData command,
        bool isPrivateMode,
        PlayerModel player,
        PageInfo? pageInfo,
        CancellationToken cancellationToken = default)
    {
        ChatModel chat = null;
        TopFull topFull;
        if (isPrivateMode)
        {
            chat = await _chatService.GetChatInfoAsync(null, command.TargetChatId);
            topFull = await _topRepository.GetTopAsync(chat?.TelegramChatId, pageInfo, player, cancellationToken: cancellationToken);
        }
        else
        {
            topFull = await _topRepository.GetTopAsync(message.Chat.Id, pageInfo, null, cancellationToken: cancellationToken);
        }

        // The page info comes from the repository result, not from the request, so callers
        // paginate with corrected totals.
        return (GenerateFullTop(topFull, chat, isPrivateMode), topFull.PageInfo);
    }

    /// <summary>
    /// Renders the all-time ranking: title, one line per position, an optional weak-hand note, then
    /// either the player's positions (private) or the chat footer (group).
    /// </summary>
    private string GenerateFullTop(TopFull topFull, ChatModel chat, bool isPrivateMode)
    {
        var translation = Translation();
        // The chat link appears in the title only when a chat record was loaded; otherwise the
        // personal title is used.
        var text = chat is null
            ? string.Format(translation.Top_personal_title, topFull.PageInfo.PageSize)
            : string.Format(translation.Top_chat_title, topFull.PageInfo.PageSize, chat.ChatLink.CreateChatLink(chat.Name));

        if (topFull.Top.Count == 0)
        {
            // An empty ranking returns only the no-entries text and explanation; the title is
            // dropped.
            return translation.Top_no_entries + translation.Top_no_entries_Full_explanation;
        }
        
        foreach (var line in topFull.Top)
        {
            var hand = line.Value;
            var position = line.Key;
            var link = hand.ToHistoryLink(BotName);
            // Extra username text is chosen with the whole page's hands in view, not just the
            // current one.
            link += _gameMessageGenerator.GenerateAdditionalUsername(hand, topFull.Top.Values);

            // Hands still in qualification use a separate line template.
            var template = hand.IsNotQualified()
                ? translation.Top_full_qualifying_game_line
                : translation.Top_full_game_line;
            var rating = string.Format(
                template,
                position,
                hand.Rating,
                link,
                $"{translation.Top_games}: {hand.Games}");
            // The player's own lines are wrapped with the highlight template, in private mode
            // only.
            if (isPrivateMode && topFull.PlayerPositions.Contains(position))
            {
                text += string.Format(translation.Top_highlight_my_game_line, rating);
            }
            else
            {
                text += rating;
            }
            
            text += translation.NewLine;
        }

        if (topFull.Top.Values.ContainsWeakHand())
        {
            text += translation.NewLine + Translation().Weak_hand_Note;
        }

        if (isPrivateMode)
        {
            text += HighlightPlayerPositions(topFull.PlayerPositions, translation);
        }
        else
        {
            text += "\n" + translation.Top_chat_footer;
        }

        return text;
    }

    /// <summary>
    /// Lists the player's positions, for example 3 and 7 joined by the translated "and", with the
    /// place word declined for a count of 2; no positions gives an empty string.
    /// </summary>
    private static string HighlightPlayerPositions(IEnumerable<int> playerPositions, TranslationBase translation)
    {
        if (playerPositions.Any())
        {
            var positions = string.Join(translation.and, playerPositions);
            var pluralize = Helper.NumDeclension(playerPositions.Count(), translation.place_nominative, translation.place_plural);
            return string.Format(translation.Top_Player_s_position, positions, pluralize);
        }

        return string.Empty;
    }

    /// <summary>
    /// Interval ranking: like the full one, but each entry also has a rating change over the
    /// interval's day count, shown with FormatRatingDelta.
    /// </summary>
    private async Task<(string Text, PageInfo? PageInfo)> GenerateActiveTopAsync(
        Message message,
        TopCommandData command,
        bool isPrivateMode,
        PlayerModel player,
        PageInfo? pageInfo,
        CancellationToken cancellationToken)
    {
        var translation = Translation();
        // Gives the interval's display word and its day count.
        ParseIntervals(command, translation, out var intervalText, out var days);

        string text;
        Dictionary<int, (HandModel hand, int rating)> top;
        IEnumerable<int> playerPositions;
        
        if (isPrivateMode)
        {
            var chat = await _chatService.GetChatInfoAsync(null, command.TargetChatId);
            (top, playerPositions, pageInfo) = await _topRepository.GetTopActiveAsync(
                chat?.TelegramChatId,
                days,
                pageInfo,
                player,
                cancellationToken: cancellationToken);
            if (chat is not null)
            {
                text = string.Format(translation.Top_active_personal_title, chat.ChatLink.CreateChatLink(chat.Name), intervalText);
            }
            else
            {
                text = string.Format(translation.Top_active_personal_title_ALL, intervalText);
            }
        }
        else
        {
            (top, playerPositions, pageInfo) = await _topRepository.GetTopActiveAsync(
                message.Chat.Id,
                days,
                pageInfo,
                null,
                cancellationToken: cancellationToken);
            // Only the group title shows the page size.
            text = string.Format(translation.Top_active_chat_title, pageInfo.PageSize, intervalText);
        }

        if (top.Count == 0)
        {
            // Unlike the full ranking, an empty interval result gets no extra explanation.
            return (translation.Top_no_entries, pageInfo);
        }

        foreach (var line in top)
        {
            var hand = line.Value.hand;
            var position = line.Key;
            var change = line.Value.rating;
            var link = hand.ToHistoryLink(BotName);
            link += _gameMessageGenerator.GenerateAdditionalUsername(hand, top.Values.Select(t => t.hand));

            // Qualifying hands also show their qualification points next to the configured
            // threshold.
            string rating = hand.IsNotQualified()
                ? string.Format(
                    translation.Top_qualifying_game_line,
                    position,
                    hand.Rating,
                    change.FormatRatingDelta(),
                    link,
                    $"{translation.Top_games}: {hand.Games}",
                    hand.QualificationPoints,
                    AldenoConfiguration.EloQualificationPoints)
                : string.Format(
                    translation.Top_game_line,
                    position,
                    hand.Rating,
                    change.FormatRatingDelta(),
                    link,
                    $"{translation.Top_games}: {hand.Games}");

            // Highlighting and the footer follow the same rules as the full ranking.
            if (isPrivateMode && playerPositions.Contains(position))
            {
                text += string.Format(translation.Top_highlight_my_game_line, rating);
            }
            else
            {
                text += rating;
            }

            text += translation.NewLine;
        }

        if (top.Values.Select(t => t.hand).ContainsWeakHand())
        {
            text += translation.NewLine + Translation().Weak_hand_Note;
        }

        if (isPrivateMode)
        {
            text += HighlightPlayerPositions(playerPositions, translation);
        }
        else
        {
            text += "\n" + translation.Top_chat_footer;
        }

        return (text, pageInfo);
    }

    /// <summary>
    /// The day count is the numeric value of the interval enum; Full has no case and throws, so
    /// callers send Full to GenerateFullTopAsync instead.
    /// </summary>
    private static void ParseIntervals(TopCommandData command, TranslationBase translation, out string intervalText, out int days)
    {
        intervalText = translation.Top_weekly;
        days = (int)command.Type!;
        intervalText = command.Type switch
        {
            TopInterval.Weekly => translation.Top_weekly,
            TopInterval.Daily => translation.Top_day,
            TopInterval.Monthly => translation.Top_monthly,
            TopInterval.Yearly => translation.Top_yearly,
            _ => throw new NotImplementedException()
        };
    }
}
