/*
 * Implements a Telegram bot's personal profile settings screens. These screens cover linking,
 * confirming and unlinking an external RTTF rating profile, choosing between the RTTF and Telegram
 * display name, picking an interface language and setting the main hand. Every inline button
 * carries callback data built as a constant prefix, an underscore, the player id and an optional
 * value, and the handlers read these back with TryParseCallbackLink. Linking is a two-step dialog:
 * AskLinkWithRTTFAsync sends a force-reply prompt and records RttfLinkCommandData in Dialog, and
 * LinkWithRTTFAsync later receives the reply with that model. Message removal and some callback
 * answers are handed to the base class through AddDeferred instead of being awaited inline. Most
 * callback handlers edit the pressed message in place, while the entry point and the link flow
 * send a new personal message.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.ReplyMarkups;
using Telegram.Bot.Types.Enums;
using ALDENO.Commands.Models;
using ALDENO.Core;
using ALDENO.Dialogs;
using ALDENO.Exceptions;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.ExternalRatings.Abstractions;
using ALDENO.ExternalRatings.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Services;
using ALDENO.Services.Abstractions;
using ALDENO.Tournaments;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Actions;

/// <summary>
/// Each public handler takes the already resolved PlayerModel and rebuilds screens from its current
/// values, so a handler that changes data first replaces its local player with the updated copy
/// returned by the repository or service.
/// </summary>
public class ProfileSettingsAction : ActionsBase
{
    private readonly ILogger<ProfileSettingsAction> _logger;
    private readonly IRttfRepository _rttfRepository;
    private readonly ITelegramBotClient _botClient;
    /// <summary>
    /// Holds multi-step conversation state, used here only by the RTTF link prompt and its reply.
    /// </summary>
    private readonly Dialog _dialog;
    private readonly IExternalProfileProvider _externalProfileProvider;
    private readonly IPlayerService _playerService;
    private readonly ITournamentService _tournamentService;

    /// <summary>
    /// The same logger instance goes both to ActionsBase and to the local field.
    /// </summary>
    public ProfileSettingsAction(ILogger<ProfileSettingsAction> logger, IDbService database, BotSettings botSettings,
        IRttfRepository rttfRepository, ITelegramBotClient botClient, Dialog dialog,
        IExternalProfileProvider externalProfileProvider, IPlayerService playerService, ITournamentService tournamentService)
        : base(logger, database, botSettings)
    {
        _logger = logger;
        _rttfRepository = rttfRepository;
        _botClient = botClient;
        _dialog = dialog;
        _externalProfileProvider = externalProfileProvider;
        _playerService = playerService;
        _tournamentService = tournamentService;
    }

    /// <summary>
    /// Callback-data prefixes; the Get*Link helpers below build the full strings and the handlers
    /// parse them using the same constants.
    /// </summary>
    public const string LINK_RTTF = "LinkRTTF";
    public const string UNLINK_RTTF = "UnlinkRTTF";
    public const string USE_RTTF_NAME = "UseRTTFName";
    public const string CHECK_PROFILE = "CheckRTTFProfile";
    public const string SHOW_PROFILE_LANGUAGE = "ShowProfileLanguage";
    public const string SELECT_PROFILE_LANGUAGE = "SelectProfileLanguage";
    public const string SHOW_PROFILE_SETTINGS = "ShowProfileSettings";
    public const string SHOW_MAIN_HAND = "ShowMainHand";
    public const string SELECT_MAIN_HAND = "SelectMainHand";
    public const string CONFIRM_MAIN_HAND = "ConfirmMainHand";

    /// <summary>
    /// Entry point for the profile screen, reached from a command message or after a link or
    /// confirmation flow. The reply always goes to the player's private chat through
    /// TelegramUserId.Value, so the player must have a Telegram id.
    /// </summary>
    public async Task ShowPersonalSettingsAsync(Message message, PlayerModel player, CancellationToken cancellationToken)
    {
        // In a group chat the command message is removed, if the base settings allow it, so only
        // the private reply remains.
        if (IsRemoveCommandAllowed()
            && message.Chat.Type != ChatType.Private)
        {
            AddDeferred(_botClient.TryRemoveMessage(_logger, message, cancellationToken));
        }

        // Uses the player's own translation rather than the culture-based Translation() used by
        // the link handlers.
        TranslationBase translation = player.GetTranslation();

        string text = GenerateProfileText(player, translation);

        InlineKeyboardMarkup keyboardMarkup = GenerateProfileKeyboard(player, translation);

        await _botClient.SafeRespondPersonalMessage(_logger, _database, player.TelegramUserId.Value, text, cancellationToken, keyboardMarkup);
    }


    /// <summary>
    /// Picks one of three RTTF lines: no link, linked but unconfirmed, or confirmed. It then
    /// inserts that line together with a user link built from the display name into the
    /// Settings_profile template.
    /// </summary>
    private string GenerateProfileText(PlayerModel player, TranslationBase translation)
    {
        string rttfLink;

        if (player.RttfUserId is null)
        {
            rttfLink = translation.Settings_profile_No_RTTF;
        }
        else if (!player.IsRttfProfileConfirmed)
        {
            rttfLink = string.Format(
                translation.Settings_profile_RTTF_not_confirmed,
                _externalProfileProvider.CreateProfileLink(player.RttfUserId.Value, player.RttfUsername),
                player.RttfConfirmationCode ?? player.TelegramUserId?.ToString());
        }
        else
        {
            // A confirmed profile shows its link followed by a hint about switching the display
            // name.
            rttfLink = _externalProfileProvider.CreateProfileLink(player.RttfUserId.Value, player.RttfUsername);
            rttfLink += translation.Settings_profile_RTTF_switch_name_hint;
        }

        string displayName = player.GetDisplayName();

        return string.Format(
            translation.Settings_profile,
            player.ToUserLink(displayName),
            rttfLink);
    }

    /// <summary>
    /// Builds one button per row. With no RTTF link the rows are Link, Main hand and Language. With
    /// an unconfirmed link they are Confirm, Unlink, Link new, Main hand and Language. With a
    /// confirmed link the name toggle replaces Confirm.
    /// </summary>
    private static InlineKeyboardMarkup GenerateProfileKeyboard(PlayerModel player, TranslationBase translation)
    {
        List<InlineKeyboardButton[]> buttons = [];

        if (player.RttfUserId is not null
            && !player.IsRttfProfileConfirmed)
        {
            buttons.Add(
            [
                new InlineKeyboardButton(translation.Settings_profile_button_Confirm_RTTF)
                {
                    CallbackData = GetCheckProfileLink(player)
                }
            ]);
        }

        if (player.RttfUserId is not null
            && player.IsRttfProfileConfirmed)
        {
            // The toggle offers the opposite of the current choice, so its callback data carries
            // the value to switch to.
            buttons.Add(
            [
                player.UseRttfName is false
                    ? new InlineKeyboardButton(translation.Settings_profile_button_Use_RTTF_name)
                    {
                        CallbackData = GetUseRttfNameLink(player, true)
                    }
                    : new InlineKeyboardButton(translation.Settings_profile_button_Use_Telegram_name)
                    {
                        CallbackData = GetUseRttfNameLink(player, false)
                    }
            ]);
        }

        if (player.RttfUserId is not null)
        {
            buttons.Add(
            [
                new InlineKeyboardButton(translation.Settings_profile_button_Unlink_RTTF)
                {
                    CallbackData = GetUnlinkRttfLink(player)
                }
            ]);
        }


        // Linking stays available when a profile is already linked; only the label changes, and
        // both labels lead to the same callback.
        buttons.Add(
        [
            player.RttfUserId is null
                ? new InlineKeyboardButton(translation.Settings_profile_button_Link_RTTF)
                {
                    CallbackData = GetEditRttfLink(player)
                }
                : new InlineKeyboardButton(translation.Settings_profile_button_Link_new_RTTF)
                {
                    CallbackData = GetEditRttfLink(player)
                }
        ]);

        // An unset main hand gets the attention icon. GetValueOrDefault then supplies HandSide's
        // default value so the label still shows a side name.
        string attention = player.MainHand.HasValue ? string.Empty : translation.IconAttention;
        buttons.Add(
        [
            new InlineKeyboardButton(string.Format(translation.Settings_profile_button_Main_hand, attention, HandSideName(player.MainHand.GetValueOrDefault(), translation)))
            {
                CallbackData = GetMainHandLink(player)
            }
        ]);

        buttons.Add(
        [
            new InlineKeyboardButton(translation.Settings_profile_button_Language)
            {
                CallbackData = GetProfileLanguagesLink(player)
            }
        ]);

        return new InlineKeyboardMarkup(buttons);
    }

    /// <summary>
    /// Asks the player for an RTTF profile link. When called from a button, the button message is
    /// removed and the callback answered. It is also called with a null query from
    /// LinkWithRTTFAsync to ask again after a failed attempt.
    /// </summary>
    public async Task AskLinkWithRTTFAsync(
        CallbackQuery? _callbackQuery,
        PlayerModel player,
        CancellationToken cancellationToken)
    {
        TranslationBase translation = Translation();

        if (_callbackQuery is not null)
        {
            AddDeferred(_botClient.TryRemoveMessage(_logger, _callbackQuery.Message, cancellationToken));
            AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, _callbackQuery.Id, cancellationToken: cancellationToken));
        }

        // The cancel advice is appended so the player knows how to leave the dialog instead of
        // replying.
        string text = translation.Settings_profile_Ask_RTTF + translation.Dialog_cancel_advice;

        // Force reply makes the Telegram client open a reply to this prompt, and the placeholder
        // shows the expected URL shape.
        ReplyMarkup forceReplyMarkup = new ForceReplyMarkup()
        {
            InputFieldPlaceholder = "https://rttf.ru/players/...",
        };

        Message message = await _botClient.SafeRespondPersonalMessage(_logger, _database, player.TelegramUserId.Value, text, cancellationToken, forceReplyMarkup);

        // DialogRespondId stores the prompt's id so that LinkWithRTTFAsync can delete the prompt
        // once the reply arrives.
        RttfLinkCommandData model = new()
        {
            DialogRespondId = message.Id,
            InitiatorId = player.TelegramUserId.Value
        };
        // Registers the dialog against the prompt message, so the player's reply can later be
        // routed back to LinkWithRTTFAsync together with this model.
        await _dialog.UpdateAsync(
            message.GetTelegramIds(false),
            message.Id,
            command: model,
            playerId: player.Id);
    }

    /// <summary>
    /// Handles the player's reply to the link prompt. Message.Text is assumed non-null. Both the
    /// prompt and the reply are queued for removal before the profile is loaded.
    /// </summary>
    public async Task LinkWithRTTFAsync(
        Message message,
        PlayerModel player,
        RttfLinkCommandData model,
        CancellationToken cancellationToken)
    {
        TranslationBase translation = Translation();
        await _botClient.SendChatAction(message.Chat, ChatAction.Typing, cancellationToken: cancellationToken);

        string link = message.Text!;

        // The ids pair the chat with the prompt message; they identify the dialog in both
        // CompleteAsync calls even when no prompt id is stored.
        TelegramIds ids = new(message.Chat.Id, model.DialogRespondId);
        if (model.DialogRespondId is not null)
        {
            AddDeferred(_botClient.TryRemoveMessage(_logger, ids, cancellationToken));
        }

        AddDeferred(_botClient.TryRemoveMessage(_logger, message, cancellationToken));

        (ExternalProfile? profile, LoadProfileError error) = await _externalProfileProvider.TryLoadProfileAsync(link, cancellationToken);

        // Success needs both a loaded profile and LoadProfileError.None; any other combination
        // takes the error path below.
        if (profile is not null && error is LoadProfileError.None)
        {
            // The link is stored on the model before the dialog is completed, so the completed
            // dialog keeps the submitted URL.
            model.RttfLink = link;
            await _dialog.CompleteAsync(ids, message.Id, model, player.Id);

            // 0 means linked, 1 means the player already has a confirmed profile, 2 means the
            // profile conflicts with another link. On 1 or 2 the player keeps its earlier value,
            // so the settings screen shows the unchanged state.
            int linkErrorCode = 0;
            try
            {
                player = await _rttfRepository.LinkRttfProfileAsync(
                    player.Id,
                    profile.Id,
                    profile.Name,
                    player.Id,
                    profile.City,
                    profile.BornYear,
                    cancellationToken);
            }
            catch (RttfProfileAlreadyConfirmedException)
            {
                linkErrorCode = 1;
            }
            catch (RttfProfileConflictException)
            {
                linkErrorCode = 2;
            }

            switch (linkErrorCode)
            {
                case 1:
                    await _botClient.RespondInChat(message, translation.Settings_profile_RTTF_must_unlink_first, cancellationToken: cancellationToken);
                    await ShowPersonalSettingsAsync(message, player, cancellationToken);
                    return;

                case 2:
                    await _botClient.RespondInChat(message, translation.Settings_profile_RTTF_already_linked, cancellationToken: cancellationToken);
                    await ShowPersonalSettingsAsync(message, player, cancellationToken);
                    return;

                default:
                    // Tournaments are notified only when the link actually changed, not on either
                    // error code.
                    await _tournamentService.NotifyPlayerRttfChangedAsync(player.Id, cancellationToken);
                    await ShowPersonalSettingsAsync(message, player, cancellationToken);
                    return;
            }
        }

        // The dialog is also completed on failure; the re-prompt below opens a fresh dialog with a
        // new prompt id.
        await _dialog.CompleteAsync(ids, message.Id, model, player.Id);

        // Maps the load error to a message; only the IncorrectId text includes the submitted link,
        // and a parsing error adds the support contact. Values other than these four throw
        // NotImplementedException.
        string error_message = error switch
        {
            LoadProfileError.IncorrectUri => translation.Settings_profile_RTTF_Error_IncorrectUri,
            LoadProfileError.UnavailableUri => translation.Settings_profile_RTTF_Error_UnavailableUri,
            LoadProfileError.IncorrectId => string.Format(translation.Settings_profile_RTTF_Error_IncorrectId, link),
            LoadProfileError.ParsingError => translation.Settings_profile_RTTF_parsing_error + ' ' + translation.Contact_support,
            _ => throw new NotImplementedException()
        };

        await _botClient.RespondInChat(message, error_message, cancellationToken: cancellationToken);

        // Passes null because there is no callback to clean up. The player is prompted again until
        // a link loads or the dialog is cancelled.
        await AskLinkWithRTTFAsync(null, player, cancellationToken);
    }

    /// <summary>
    /// Asks the external provider whether the RTTF profile is now confirmed and receives an updated
    /// player from it.
    /// </summary>
    public async Task CheckProfileConfirmationAsync(
        CallbackQuery callbackQuery,
        PlayerModel player,
        CancellationToken cancellationToken)
    {
        TranslationBase translation = Translation();
        await _botClient.SendChatAction(callbackQuery.Message!.Chat, ChatAction.Typing, cancellationToken: cancellationToken);

        player = await _externalProfileProvider.CheckConfirmationAsync(player, cancellationToken);

        // On success the old screen is removed and a fresh settings message is sent. On failure
        // the callback is answered with an alert popup (show-alert true) and the message is left
        // unchanged.
        if (player.IsRttfProfileConfirmed)
        {
            AddDeferred(_botClient.TryRemoveMessage(_logger, callbackQuery.Message, cancellationToken));
            AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, cancellationToken: cancellationToken));
            await ShowPersonalSettingsAsync(callbackQuery.Message, player, cancellationToken);
        }
        else
        {
            await _botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, translation.Settings_profile_RTTF_not_confirmed_alert, true, cancellationToken: cancellationToken);
        }
    }

    /// <summary>
    /// Reads the target flag from callback data such as "UseRTTFName_42_True"; the player id part
    /// is discarded because the player is already resolved.
    /// </summary>
    public async Task SwitchUseRttfNameAsync(
        CallbackQuery callbackQuery,
        PlayerModel player,
        CancellationToken cancellationToken)
    {
        if (!callbackQuery.Data!.TryParseCallbackLink(USE_RTTF_NAME, out _, out bool useRttfName))
        {
            // Malformed callback data is treated as a caller error and thrown as ArgumentException
            // rather than answered.
            throw new ArgumentException("Unable to parse callback data: " + callbackQuery.Data, nameof(callbackQuery));
        }

        AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, cancellationToken: cancellationToken));

        // Only the parsed flag is passed, with null for the other two values, and the returned
        // player is used to re-render.
        player = await _rttfRepository.UpdateRttfProfileAsync(
            player.Id,
            null,
            null,
            useRttfName);

        TranslationBase translation = Translation();
        string text = GenerateProfileText(player, translation);
        InlineKeyboardMarkup keyboardMarkup = GenerateProfileKeyboard(player, translation);

        // Edits the pressed message in place with HTML parsing and link previews off, matching how
        // the profile text is rendered elsewhere.
        await _botClient.SafeEditMessageText(
            _logger,
            callbackQuery.Message!.Chat,
            callbackQuery.Message.MessageId,
            text,
            ParseMode.Html,
            linkPreviewOptions: LinkPreviewOptions.Disabled,
            replyMarkup: keyboardMarkup,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Removes the RTTF link, notifies tournaments, then redraws the same message. After unlinking
    /// the keyboard falls back to the Link, Main hand and Language rows.
    /// </summary>
    public async Task UnlinkRttfAsync(
        CallbackQuery callbackQuery,
        PlayerModel player,
        CancellationToken cancellationToken)
    {
        AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, cancellationToken: cancellationToken));

        player = await _rttfRepository.UnlinkRttfProfileAsync(
            player.Id,
                  cancellationToken);

        await _tournamentService.NotifyPlayerRttfChangedAsync(player.Id, cancellationToken);

        TranslationBase translation = Translation();
        string text = GenerateProfileText(player, translation);
        InlineKeyboardMarkup keyboardMarkup = GenerateProfileKeyboard(player, translation);

        await _botClient.SafeEditMessageText(
            _logger,
            callbackQuery.Message!.Chat,
            callbackQuery.Message.MessageId,
            text,
            ParseMode.Html,
            linkPreviewOptions: LinkPreviewOptions.Disabled,
            replyMarkup: keyboardMarkup,
            cancellationToken: cancellationToken);
    }


    /// <summary>
    /// For player 42 and true this yields "UseRTTFName_42_True", since bool formats as True or
    /// False.
    /// </summary>
    private static string GetUseRttfNameLink(PlayerModel player, bool useRttfName)
        => $"{USE_RTTF_NAME}_{player.Id}_{useRttfName}";

    private static string GetCheckProfileLink(PlayerModel player) => $"{CHECK_PROFILE}_{player.Id}";

    private static string GetEditRttfLink(PlayerModel player) => $"{LINK_RTTF}_{player.Id}";

    private static string GetUnlinkRttfLink(PlayerModel player) => $"{UNLINK_RTTF}_{player.Id}";

    private static string GetProfileLanguagesLink(PlayerModel player) => $"{SHOW_PROFILE_LANGUAGE}_{player.Id}";

    /// <summary>
    /// The language code is written by its enum name, which SelectProfileLanguageAsync parses back
    /// into LanguageCode.
    /// </summary>
    private static string GetSelectProfileLanguageLink(PlayerModel player, LanguageCode code) => $"{SELECT_PROFILE_LANGUAGE}_{player.Id}_{code}";

    /// <summary>
    /// Lists every supported language under its native name, one per row, plus a back row; hence
    /// the capacity of count plus one. The current language is marked by comparing the player's
    /// stored code string with the enum name.
    /// </summary>
    public async Task ShowProfileLanguagesAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        TranslationBase translation = Translation(player.GetCultureInfo());
        Dictionary<LanguageCode, string> languages = SupportedLanguages.GetNativeNames();

        List<InlineKeyboardButton[]> buttons = new(languages.Count + 1);

        foreach (var languageKvp in languages)
        {
            var line = string.Format(translation.Settings_Language_button,
                player.LanguageCode == languageKvp.Key.ToString() ? translation.IconSelected : string.Empty,
                languageKvp.Value,
                languageKvp.Key);

            buttons.Add(
            [
                new InlineKeyboardButton(line)
                {
                    CallbackData = GetSelectProfileLanguageLink(player, languageKvp.Key)
                }
            ]);
        }

        buttons.Add(
        [
            new InlineKeyboardButton(translation.Settings_Action_Back_to_settings)
            {
                CallbackData = GetProfileSettingsLink(player)
            }
        ]);

        string text = translation.Settings_profile_Select_languages;
        // Edits the message in the player's private chat, identified by TelegramUserId, rather
        // than in the callback's chat.
        await _botClient.SafeEditMessageText(_logger, player.TelegramUserId, callbackQuery.Message!.Id, text, ParseMode.Html, null, null, new InlineKeyboardMarkup(buttons), cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Saves the chosen language, then redraws the language list. Because that list takes its
    /// translation from the saved player's culture, it appears in the new language with the
    /// checkmark moved.
    /// </summary>
    public async Task SelectProfileLanguageAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        if (!callbackQuery.Data!.TryParseCallbackLink(SELECT_PROFILE_LANGUAGE, out _, out LanguageCode languageCode))
        {
            throw new ArgumentException("Unable to parse callback data: " + callbackQuery.Data, nameof(callbackQuery));
        }

        player = await _playerService.SetPreferredLanguageAsync(player.Id, languageCode.ToString(), cancellationToken);
        // Keeps the base class's CurrentCultureInfo in line with the newly saved language.
        CurrentCultureInfo = player.GetCultureInfo();
        AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, cancellationToken: cancellationToken));

        await ShowProfileLanguagesAsync(callbackQuery, player, cancellationToken);
    }

    private static string GetProfileSettingsLink(PlayerModel player)
        => $"{SHOW_PROFILE_SETTINGS}_{player.Id}";

    /// <summary>
    /// Target of the back buttons: redraws the profile screen in the same message instead of
    /// sending a new one as ShowPersonalSettingsAsync does.
    /// </summary>
    public async Task ShowPersonalSettingsFromCallbackAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        TranslationBase translation = player.GetTranslation();

        string text = GenerateProfileText(player, translation);

        InlineKeyboardMarkup keyboardMarkup = GenerateProfileKeyboard(player, translation);
        AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, cancellationToken: cancellationToken));

        await _botClient.SafeEditMessageText(_logger, player.TelegramUserId, callbackQuery.Message!.Id, text, ParseMode.Html, linkPreviewOptions: LinkPreviewOptions.Disabled, replyMarkup: keyboardMarkup, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Opens the main-hand screen from the profile keyboard by editing the pressed message.
    /// </summary>
    public async Task ShowMainHandAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, cancellationToken: cancellationToken));
        await RenderMainHandScreenAsync(callbackQuery, player, cancellationToken);
    }

    /// <summary>
    /// Parses the side from data such as "SelectMainHand_42_Left" and saves it with a toast naming
    /// that side.
    /// </summary>
    public async Task SelectMainHandAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        if (!callbackQuery.Data!.TryParseCallbackLink(SELECT_MAIN_HAND, out _, out HandSide side))
        {
            throw new ArgumentException("Unable to parse callback data: " + callbackQuery.Data, nameof(callbackQuery));
        }

        TranslationBase translation = player.GetTranslation();
        await PersistMainHandAsync(callbackQuery, player, side, string.Format(translation.Settings_profile_Main_hand_changed, HandSideName(side, translation)), cancellationToken);
    }

    /// <summary>
    /// Confirming the default stores HandSide.Right explicitly, with its own confirmation toast.
    /// </summary>
    public async Task ConfirmMainHandAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        TranslationBase translation = player.GetTranslation();
        await PersistMainHandAsync(callbackQuery, player, HandSide.Right, translation.Settings_profile_Main_hand_confirmed, cancellationToken);
    }

    /// <summary>
    /// Saves the side and redraws the main-hand screen in every case. If the hand is already set,
    /// the player is reloaded, falling back to the passed copy if none is found, and a locked toast
    /// is shown. An out-of-range side gives no toast, so the callback is not answered here.
    /// </summary>
    private async Task PersistMainHandAsync(CallbackQuery callbackQuery, PlayerModel player, HandSide side, string? toast, CancellationToken cancellationToken)
    {
        try
        {
            player = await _playerService.SetMainHandAsync(player.Id, side, cancellationToken);
        }
        catch (MainHandAlreadySetException)
        {
            PlayerModel? existing = await _playerService.GetPlayerAsync(player.Id, cancellationToken: cancellationToken);
            player = existing ?? player;
            toast = player.GetTranslation().Settings_profile_Main_hand_locked;
        }
        catch (ArgumentOutOfRangeException)
        {
            toast = null;
        }

        if (!string.IsNullOrEmpty(toast))
        {
            AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, toast, cancellationToken: cancellationToken));
        }

        await RenderMainHandScreenAsync(callbackQuery, player, cancellationToken);
    }

    /// <summary>
    /// Returns the edit task directly; callers await it.
    /// </summary>
    private Task RenderMainHandScreenAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        TranslationBase translation = player.GetTranslation();
        return _botClient.SafeEditMessageText(
            _logger,
            player.TelegramUserId,
            callbackQuery.Message!.Id,
            GenerateMainHandText(player, translation),
            ParseMode.Html,
            linkPreviewOptions: LinkPreviewOptions.Disabled,
            replyMarkup: GenerateMainHandKeyboard(player, translation),
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Text is the hint, a blank line, then either the saved side or the banner asking to confirm
    /// the default.
    /// </summary>
    private static string GenerateMainHandText(PlayerModel player, TranslationBase translation)
    {
        if (player.MainHand is not null)
        {
            return translation.Settings_profile_Main_hand_hint + translation.NewLine + translation.NewLine
                   + string.Format(translation.Settings_profile_Main_hand_set, HandSideName(player.MainHand.Value, translation));
        }

        return translation.Settings_profile_Main_hand_hint + translation.NewLine + translation.NewLine
               + translation.Settings_profile_Main_hand_confirm_banner;
    }

    /// <summary>
    /// Side choices and the confirm row appear only while the hand is unset. Once set, only the
    /// back row is shown, so a set hand cannot be changed from this screen.
    /// </summary>
    private static InlineKeyboardMarkup GenerateMainHandKeyboard(PlayerModel player, TranslationBase translation)
    {
        List<InlineKeyboardButton[]> buttons = [];

        if (player.MainHand is null)
        {
            buttons.Add(
            [
                new InlineKeyboardButton(string.Format(translation.Settings_profile_Main_hand_option, string.Empty, translation.Hand_Side_Right))
                {
                    CallbackData = GetSelectMainHandLink(player, HandSide.Right)
                },
                new InlineKeyboardButton(string.Format(translation.Settings_profile_Main_hand_option, string.Empty, translation.Hand_Side_Left))
                {
                    CallbackData = GetSelectMainHandLink(player, HandSide.Left)
                }
            ]);

            buttons.Add(
            [
                new InlineKeyboardButton(translation.Settings_profile_Main_hand_confirm_action)
                {
                    CallbackData = GetConfirmMainHandLink(player)
                }
            ]);
        }

        buttons.Add(
        [
            new InlineKeyboardButton(translation.Settings_Action_Back_to_settings)
            {
                CallbackData = GetProfileSettingsLink(player)
            }
        ]);

        return new InlineKeyboardMarkup(buttons);
    }

    /// <summary>
    /// Any value other than Left is named as right.
    /// </summary>
    private static string HandSideName(HandSide side, TranslationBase translation)
        => side == HandSide.Left ? translation.Hand_Side_Left : translation.Hand_Side_Right;

    private static string GetMainHandLink(PlayerModel player) => $"{SHOW_MAIN_HAND}_{player.Id}";

    /// <summary>
    /// For player 42 and Left this yields "SelectMainHand_42_Left", using the enum name.
    /// </summary>
    private static string GetSelectMainHandLink(PlayerModel player, HandSide side) => $"{SELECT_MAIN_HAND}_{player.Id}_{side}";

    private static string GetConfirmMainHandLink(PlayerModel player) => $"{CONFIRM_MAIN_HAND}_{player.Id}";
}
