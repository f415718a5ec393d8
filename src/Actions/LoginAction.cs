/*
 * Drives a two-step Telegram login confirmation for a player. ShowAuthenticationAsync sends the
 * player a private message with two buttons: a Login button whose callback data carries the user
 * token, and a Cancel button. The callback handlers then either parse that token back and store it
 * through the player service before replying with success, or just delete the prompt. The constant
 * prefixes are shared between the keyboard builder and the parser, so changing one side alone
 * breaks confirmation.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Services.Abstractions;

namespace ALDENO.Actions;

public class LoginAction : ActionsBase
{
    private readonly ILogger<LoginAction> _logger;
    private readonly ITelegramBotClient _bot;
    private readonly IPlayerService _playerService;

    public LoginAction(ILogger<LoginAction> logger, IDbService database, BotSettings botSettings,
        ITelegramBotClient bot, IPlayerService playerService)
        : base(logger, database, botSettings)
    {
        _logger = logger;
        _bot = bot;
        _playerService = playerService;
    }

    public const string CONFIRM_AUTHENTICATION = "ConfirmAuthentication";
    public const string CANCEL_AUTHENTICATION = "CancelAuthentication";

    /// <summary>
    /// Requires player.TelegramUserId to be set; reading .Value on an empty nullable throws
    /// InvalidOperationException before anything is sent.
    /// </summary>
    public async Task ShowAuthenticationAsync(PlayerModel player, Guid userToken, CancellationToken cancellationToken)
    {
        var translation = Translation();
        var text = GenerateAuthenticationText(player, translation);
        var markup = GenerateAuthenticationKeyboard(userToken, translation);

        await _bot.SafeRespondPersonalMessage(
            _logger,
            _database,
            player.TelegramUserId!.Value,
            text,
            cancellationToken,
            replyMarkup: markup);
    }

    private static string GenerateAuthenticationText(
        PlayerModel player,
        Translations.TranslationBase translation)
    {
        return string.Format(
            translation.Login_message,
            player.GetDisplayName());
    }

    private static InlineKeyboardMarkup GenerateAuthenticationKeyboard(
        Guid userToken,
        Translations.TranslationBase translation)
    {
        var buttons = new List<InlineKeyboardButton[]>();

        buttons.Add(new[]
        {
            new InlineKeyboardButton(translation.ButtonLogin)
            {
                // Example: the prefix, an underscore and a default-format Guid give 22 + 36 = 58
                // characters, inside Telegram's 64-byte callback data limit, so a longer prefix
                // leaves little room.
                CallbackData = GetConfirmAuthenticationLink(userToken),
            },
        });

        buttons.Add(new[]
        {
            new InlineKeyboardButton(translation.ButtonCancel)
            {
                CallbackData = GetCancelAuthenticationLink(),
            },
        });

        return new InlineKeyboardMarkup(buttons);
    }

    public async Task ConfirmAuthenticationAsync(
        CallbackQuery callbackQuery,
        PlayerModel player,
        CancellationToken cancellationToken)
    {
        var translation = Translation();

        // Any callback that lacks the confirm prefix, or whose remainder is not a Guid, throws
        // here before the token is stored, so bad input changes nothing.
        if (!Helper.TryParseCallbackLink(
            callbackQuery.Data,
            CONFIRM_AUTHENTICATION,
            out string tokenText)
            || !Guid.TryParse(tokenText, out var token))
        {
            throw new ArgumentException(
                $"Unable to parse callback data: {callbackQuery.Data}",
                nameof(callbackQuery));
        }

        // The token is stored before the success message and prompt removal, so a failing send
        // still leaves the login confirmed.
        await _playerService.AddTelegramTokenAsync(player.Id, token);

        var text = translation.Login_success_message;

        await _bot.SafeRespondPersonalMessage(
            _logger,
            _database,
            player.TelegramUserId!.Value,
            text,
            cancellationToken);

        await _bot.TryRemoveMessage(_logger, callbackQuery.Message!, cancellationToken);
    }

    public async Task CancelAuthenticationAsync(
        CallbackQuery callbackQuery,
        CancellationToken cancellationToken)
    {
        await _bot.TryRemoveMessage(_logger, callbackQuery.Message!, cancellationToken);
    }

    private static string GetConfirmAuthenticationLink(Guid userToken)
    {
        // Must match the prefix that ConfirmAuthenticationAsync passes to TryParseCallbackLink;
        // the token follows a single underscore.
        return $"{CONFIRM_AUTHENTICATION}_{userToken}";
    }

    private static string GetCancelAuthenticationLink()
    {
        return CANCEL_AUTHENTICATION;
    }
}
