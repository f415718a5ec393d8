/*
 * Runs a Telegram inline-keyboard dialog in which one player picks games to discard.
 * CreateDiscardingDialog builds the first state, which maps each game id to its button text and a
 * not-selected flag. GenerateSelectMessage turns that state into text plus a keyboard. On each
 * button press, SelectGameAsync loads the stored state, flips one game's flag, redraws the
 * ephemeral message and saves the state back. UpdateGamesMessageAsync separately redraws the
 * chat's games summary message from the repository.
 */
#region

using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Commands.Models;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;
using ALDENO.Types;

#endregion

namespace ALDENO.Services;

public class Discarder
{
    private readonly ILogger<Discarder> _logger;
    private readonly IGameRepository _gameRepository;
    private readonly GameMessageGenerator _messageGenerator;
    private readonly IEphemeralMessenger _ephemeral;
    private readonly Dialog _dialog;

    public Discarder(
        ILogger<Discarder> _logger,
        IGameRepository _gameRepository,
        GameMessageGenerator _messageGenerator,
        IEphemeralMessenger _ephemeral,
        Dialog _dialog)
    {
        this._logger = _logger;
        this._gameRepository = _gameRepository;
        this._messageGenerator = _messageGenerator;
        this._ephemeral = _ephemeral;
        this._dialog = _dialog;
    }

    public DiscardCommandData CreateDiscardingDialog(IEnumerable<GameModel> discardingGames, PlayerModel confirmer, TranslationBase translation, Message message)
    {
        // The dialog is tied to the chat message of the first game that has both a chat and a
        // Telegram message id; if no game has both, the ids of the incoming message are used.
        var anyGame = discardingGames.FirstOrDefault(g => g.Chat is not null && g.TelegramMessageId.HasValue);
        var ids = anyGame is not null ? new TelegramIds(anyGame) : message.GetTelegramIds();

        // Every game starts unselected, keyed by its Id, which the select callbacks later carry;
        // ToDictionary throws if two games share an Id.
        var buttons = discardingGames.ToDictionary(
                k => k.Id,
                v => (GenerateButtonText(v, translation), false));

        // Only the initiator may toggle games later (see SelectGameAsync); .Value throws if the
        // confirmer has no Telegram user id.
        return new()
        {
            Games = buttons,
            InitiatorId = confirmer.TelegramUserId!.Value,
            OriginalIds = ids,
        };
    }

    public (string, InlineKeyboardMarkup) GenerateSelectMessage(DiscardCommandData discardingDialog, PlayerModel confirmer, string selectPrefix, string confirmSelected, string confirmAll, TranslationBase translation, string? revertTournamentCallback = null, string? tournamentName = null)
    {
        var text = GenerateSelectGamesText(confirmer, translation);

        var keyboard = GenerateSelectGamesKeyboard(discardingDialog, translation, selectPrefix, confirmSelected, confirmAll, revertTournamentCallback, tournamentName);

        return (text, keyboard);
    }

    /// <summary>
    /// Variant of <see cref="GenerateSelectMessage"/> for the case when there are no games to select:
    /// only the tournament-revert button is rendered.
    /// </summary>
    public virtual (string, InlineKeyboardMarkup) GenerateTournamentOnlyMessage(PlayerModel confirmer, TranslationBase translation, string revertTournamentCallback, string tournamentName)
    {
        var text = GenerateSelectGamesText(confirmer, translation);
        var revertTournamentButton = new InlineKeyboardButton(string.Format(translation.Revert_tournament_button, tournamentName))
        {
            CallbackData = revertTournamentCallback,
        };
        // A single row holding only the revert button, so no confirm buttons are offered here.
        var buttons = new List<InlineKeyboardButton[]> { new[] { revertTournamentButton } };
        return (text, new InlineKeyboardMarkup(buttons));
    }

    public async Task SelectGameAsync(
        ITelegramBotClient botClient,
        CallbackQuery callbackQuery,
        PlayerModel player,
        TranslationBase translation,
        string selectPrefix,
        string confirmSelected,
        string confirmAll,
        CancellationToken cancellationToken,
        string? revertTournamentCallback = null,
        string? tournamentName = null)
    {
        var fromId = callbackQuery.From.Id;
        var originalMessage = callbackQuery.Message;
        var ids = originalMessage!.GetTelegramIds();
        // The callback data is parsed before the dialog is loaded, so malformed data throws
        // ArgumentException even when the wrong user pressed the button.
        var gameId = ParseGameId(callbackQuery, selectPrefix);

        // State is looked up by the message's Telegram ids plus the pressing player's id; a
        // missing dialog or a press from anyone but the initiator is refused with a callback
        // answer and changes nothing.
        var discardingDialog = (DiscardCommandData?)await _dialog.LoadCommandAsync(ids, player.Id);
        if (discardingDialog is null || fromId != discardingDialog.InitiatorId)
        {
            _logger.LogWarning($"Unexpected user for discarding (reverting) dialog {ids}: {fromId}.");
            await botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, translation.Dialog_wrong_user, true, cancellationToken: cancellationToken);
            return;
        }

        // Indexing throws KeyNotFoundException if the callback names a game that is not part of
        // this dialog.
        var oldState = discardingDialog.Games[gameId]; // State - (data, selected).
        // Only the selected flag flips; the stored button text is reused, so the game is not read
        // from the repository again.
        var updatedState = oldState with { Item2 = !oldState.Item2 };
        discardingDialog.Games[gameId] = updatedState;

        var newText = GenerateSelectGamesText(player, translation);
        var keyboard = GenerateSelectGamesKeyboard(discardingDialog, translation, selectPrefix, confirmSelected, confirmAll, revertTournamentCallback, tournamentName);
        // The edit goes to the stored receiver if one is set, otherwise to whoever pressed the
        // button.
        await _ephemeral.EditAsync(ids.ChatId, ids.MessageId, ids.ReceiverUserId ?? fromId, ids.EphemeralMessageId, newText, cancellationToken, keyboard, ids.TopicId);

        // The toggled state is saved only after the edit call returns; the next press reloads
        // whatever is saved here.
        await _dialog.UpdateAsync(ids, ids.MessageId, discardingDialog, player.Id);
    }

    private static string GenerateButtonText(GameModel game, TranslationBase translation)
    {
        var template = translation.Discard_Game_button_template;
        // Template slots: {0} and {1} are the two hands' display names, {2} and {3} the scores.
        var args = new object[] { game.PlayerHand1.GetDisplayNameOrLogin(true), game.PlayerHand2.GetDisplayNameOrLogin(true), game.Score1, game.Score2 };
        return string.Format(template, args);
    }

    private static string GenerateSelectGamesText(PlayerModel confirmer, TranslationBase translation)
    {
        // {0} is a link to the confirmer, {1} the label used on the confirm-selected button.
        return string.Format(translation.Discard_Select_multiple_games, confirmer.ToUserLink(), translation.Discard_selected_games);
    }

    private static InlineKeyboardMarkup GenerateSelectGamesKeyboard(DiscardCommandData discardingDialog, TranslationBase translation, string selectPrefix, string confirmSelected, string confirmAll, string? revertTournamentCallback = null, string? tournamentName = null)
    {
        const int adminButtonsCount = 1;
        var buttons = new List<InlineKeyboardButton[]>(discardingDialog.Games.Count + adminButtonsCount);
        // Each game gets its own row, in the dictionary's enumeration order.
        foreach (var (gameId, (buttonTextPart, buttonClicked)) in discardingDialog.Games)
        {
            // Selected games get the icon prefix; for an unselected game the text simply starts
            // with a space.
            var text = $"{(buttonClicked ? translation.IconSelected : string.Empty)} {buttonTextPart}";
            var button = new InlineKeyboardButton(text)
            {
                CallbackData = GetSelectGameLink(gameId, selectPrefix),
            };
            buttons.Add([button]);
        }

        // The revert row appears only when both the callback and the tournament name are given.
        if (revertTournamentCallback is not null && tournamentName is not null)
        {
            var revertTournamentButton = new InlineKeyboardButton(string.Format(translation.Revert_tournament_button, tournamentName))
            {
                CallbackData = revertTournamentCallback,
            };
            buttons.Add([revertTournamentButton]);
        }

        // Confirm-all and confirm-selected share one template and always come last, in that order.
        var confirmAllText = string.Format(translation.Discard_selected_games_Template, translation.Discard_ALL_games);
        var confirmAllButton = new InlineKeyboardButton(confirmAllText)
        {
            CallbackData = confirmAll,
        };
        buttons.Add([confirmAllButton]);

        var confirmText = string.Format(translation.Discard_selected_games_Template, translation.Discard_selected_games);
        var confirmButton = new InlineKeyboardButton(confirmText)
        {
            CallbackData = confirmSelected,
        };
        buttons.Add([confirmButton]);
        return new InlineKeyboardMarkup(buttons);
    }

    /// <summary>
    /// For prefix "sel" and game 42 this gives "sel_42", the form ParseGameId expects
    /// Helper.TryParseCallbackLink to read back.
    /// </summary>
    private static string GetSelectGameLink(int gameId, string selectPrefix) => $"{selectPrefix}_{gameId}";

    private static int ParseGameId(CallbackQuery callbackQuery, string selectPrefix)
    {
        if (!Helper.TryParseCallbackLink(callbackQuery.Data, selectPrefix, out int gameId))
        {
            throw new ArgumentException("Unable to parse callback data: " + callbackQuery.Data, nameof(callbackQuery));
        }

        return gameId;
    }

    internal async Task UpdateGamesMessageAsync(ITelegramBotClient botClient, TelegramIds ids, string chatLanguage, CancellationToken cancellationToken)
    {
        // The summary is rebuilt from every game stored for these ids, not just the discarded
        // ones; the boardMode the generator reports is passed on to the edit.
        var allGames = await _gameRepository.GetAllGamesAsync(ids);
        var updatedConfirmations = _messageGenerator.Confirmation(allGames, chatLanguage, out var boardMode, false);

        // The edit needs a message id; .Value throws when it is null.
        await botClient.SafeEditMessageText(_logger, ids.ChatId,
            ids.MessageId!.Value,
            updatedConfirmations,
            ParseMode.Html,
            null,
            LinkPreviewOptions.Disabled,
            boardMode, cancellationToken: cancellationToken);
    }
}
