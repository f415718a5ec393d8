/*
 * Runs an admin-only, button-driven merge of two player records. AskMergeAsync checks the
 * requester and previews which player will be the source and which the destination. It then picks
 * a default side for each overridable field, posts a summary with a keyboard, and saves the
 * command data as dialog state keyed by the posted message. The three callback handlers reload
 * that state and ignore anyone other than the initiator. ToggleFieldAsync flips one field's side
 * and redraws the message, DiscardMergeAsync closes the dialog, and MergeAsync closes it and
 * performs the merge, reporting the result or a known failure to the chat.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Commands.Models;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Dialogs;
using ALDENO.Exceptions;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Actions;

public class MergeAction : ActionsBase
{
    private readonly ILogger<MergeAction> _logger;
    private readonly ITelegramBotClient _bot;
    private readonly IPlayerService _playerService;
    /// <summary>
    /// Holds the per-message merge state between the initial command and the button callbacks;
    /// every handler loads and saves MergeCommandData through it, using the prompt message's
    /// Telegram ids.
    /// </summary>
    private readonly Dialog _mergeDialog;

    public MergeAction(ILogger<MergeAction> logger, IDbService database, BotSettings botSettings,
        ITelegramBotClient bot, IPlayerService playerService, Dialog mergeDialog)
        : base(logger, database, botSettings)
    {
        _logger = logger;
        _bot = bot;
        _playerService = playerService;
        _mergeDialog = mergeDialog;
    }

    public const string MERGE_CONFIRMED = "MergeConfirmed";
    public const string MERGE_DISCARDED = "MergeDiscarded";
    public const string MERGE_TOGGLE_FIELD = "MergeToggleField";

    public async Task AskMergeAsync(
        Message message,
        PlayerModel admin,
        MergeCommandData data,
        CancellationToken cancellationToken)
    {
        TranslationBase translation = Translation(CultureInfoHelper.GetCultureInfo(admin));

        // Both conditions are required: only a super admin may start a merge, and only in a
        // private chat.
        if (!IsSuperAdmin(message.From!) || message.Chat.Type != ChatType.Private)
        {
            await _bot.RespondInChat(
                message,
                translation.Not_allowed_user,
                cancellationToken: cancellationToken);
            return;
        }

        // When IsFull fails, the admin gets the wrong-format message and no preview is attempted.
        if (!data.IsFull())
        {
            await _bot.RespondInChat(
                message,
                translation.Merge_wrong_command_format,
                cancellationToken: cancellationToken);
            return;
        }

        PlayerModel source;
        PlayerModel destination;

        // The service, not the command order, decides which of PlayerId1 and PlayerId2 becomes
        // source and which destination, so everything below uses the returned pair.
        try
        {
            (source, destination) = await _playerService.PreviewMergeAsync(
                data.PlayerId1,
                data.PlayerId2,
                cancellationToken);
        }
        catch (PlayerNotFoundException exception)
        {
            _logger.LogWarning(
                exception,
                "Merge: player not found ({id1}, {id2})",
                data.PlayerId1,
                data.PlayerId2);

            await _bot.RespondInChat(
                message,
                string.Format(translation.Merge_player_not_found, exception.PlayerId),
                cancellationToken: cancellationToken);
            return;
        }

        data.SourcePlayerId = source.Id;
        data.DestinationPlayerId = destination.Id;
        // Every overridable field gets an entry, even those whose values are equal and get no
        // button; ToDictionary throws if two descriptors share a key.
        data.FieldTakeFromSource = MergeFields.Overridable
            .ToDictionary(f => f.Key, f => DefaultTakeFromSource(f, source, destination));

        string replyText = BuildConfirmationText(source, destination, translation);
        InlineKeyboardMarkup markup = BuildKeyboard(source, destination, data, translation);

        Message replyMessage = await _bot.RespondInChat(
            message,
            replyText,
            markup,
            cancellationToken);

        // Command text and initiator are recorded before the state is saved; InitiatorId is what
        // the callback handlers compare the pressing user against.
        data.Command = message.Text!;
        data.InitiatorId = message.From!.Id;

        // State is keyed by the reply message, not the admin's command, because button callbacks
        // arrive on the reply.
        await _mergeDialog.UpdateAsync(
            replyMessage.GetTelegramIds(),
            replyMessage.Id,
            data,
            admin.Id);
    }

    public async Task MergeAsync(
        CallbackQuery callbackQuery,
        PlayerModel admin,
        CancellationToken cancellationToken)
    {
        Message message = callbackQuery.Message!;
        TelegramIds ids = message.GetTelegramIds();
        TranslationBase translation = Translation(CultureInfoHelper.GetCultureInfo(admin));

        // When no state is found for this message, the callback is only logged and left
        // unanswered.
        MergeCommandData? data = (MergeCommandData?)await _mergeDialog.LoadCommandAsync(ids, admin.Id);
        if (data is null)
        {
            _logger.LogWarning("Unable to locate merge dialog: {ids}", ids);
            return;
        }

        // Presses by anyone other than the admin who issued the command are ignored without an
        // answer.
        if (callbackQuery.From.Id != data.InitiatorId)
        {
            _logger.LogWarning(
                "Unexpected confirming person for merge: {fromId}.",
                callbackQuery.From.Id);
            return;
        }

        // The dialog is completed and the prompt removal queued before the merge runs. A merge
        // failure is therefore reported as a new message in the same chat and topic rather than on
        // the prompt.
        await _mergeDialog.CompleteAsync(ids, message.Id, data, admin.Id);

        AddDeferred(_bot.SafeAnswerCallbackQuery(
            _logger,
            callbackQuery.Id,
            translation.Confirmation_accepted,
            cancellationToken: cancellationToken));
        AddDeferred(_bot.TryRemoveMessage(_logger, message, cancellationToken));

        PlayerModel result;
        try
        {
            // Passes the original ids and the per-field choices; the service returns the surviving
            // player, whose default-rating hand is reported below.
            result = await _playerService.MergePlayersByIdAsync(
                data.PlayerId1,
                data.PlayerId2,
                data.FieldTakeFromSource,
                cancellationToken);
        }
        catch (PlayerNotFoundException exception)
        {
            _logger.LogWarning(
                exception,
                "Merge: player not found on confirmation ({id1}, {id2})",
                data.PlayerId1,
                data.PlayerId2);

            await _bot.RespondInChat(
                message.Chat.Id,
                message.GetTopicId(),
                string.Format(translation.Merge_player_not_found, exception.PlayerId),
                cancellationToken: cancellationToken);
            return;
        }
        catch (MergePlayersException exception)
        {
            // Raised when the two players share games; the admin sees the count taken from the
            // exception.
            _logger.LogWarning(
                exception,
                "Merge: common games between players ({id1}, {id2})",
                data.PlayerId1,
                data.PlayerId2);

            await _bot.RespondInChat(
                message.Chat.Id,
                message.GetTopicId(),
                string.Format(translation.Merge_common_games, exception.GamesCount),
                cancellationToken: cancellationToken);
            return;
        }

        _logger.LogInformation(
            "Merge completed: {id1} + {id2} -> {destId} by {admin}.",
            data.PlayerId1,
            data.PlayerId2,
            result.Id,
            admin.Id);

        HandModel destinationHand = result.Hand(DefaultRatingType);
        string replyText = string.Format(
            translation.Merge_done,
            destinationHand.ToHistoryLink(BotName),
            result.Id,
            destinationHand.Rating,
            destinationHand.Games);

        await _bot.RespondInChat(
            message.Chat.Id,
            message.GetTopicId(),
            replyText,
            cancellationToken: cancellationToken);
    }

    public async Task DiscardMergeAsync(
        CallbackQuery callbackQuery,
        PlayerModel admin,
        CancellationToken cancellationToken)
    {
        Message message = callbackQuery.Message!;
        TelegramIds ids = message.GetTelegramIds();
        TranslationBase translation = Translation(CultureInfoHelper.GetCultureInfo(admin));

        MergeCommandData? data = (MergeCommandData?)await _mergeDialog.LoadCommandAsync(ids, admin.Id);
        if (data is null)
        {
            _logger.LogWarning("Unable to locate merge dialog: {ids}", ids);
            return;
        }

        if (callbackQuery.From.Id != data.InitiatorId)
        {
            _logger.LogWarning(
                "Unexpected confirming person for merge: {fromId}.",
                callbackQuery.From.Id);
            return;
        }

        AddDeferred(_bot.SafeAnswerCallbackQuery(
            _logger,
            callbackQuery.Id,
            translation.Confirmation_accepted,
            cancellationToken: cancellationToken));
        // Unlike MergeAsync, this touches no player data; the dialog is simply closed after the
        // answer and removal are queued.
        AddDeferred(_bot.TryRemoveMessage(_logger, ids, cancellationToken));
        await _mergeDialog.CompleteAsync(ids, message.Id, data, admin.Id);
    }

    public async Task ToggleFieldAsync(
        CallbackQuery callbackQuery,
        PlayerModel admin,
        CancellationToken cancellationToken)
    {
        Message message = callbackQuery.Message!;
        TelegramIds ids = message.GetTelegramIds();
        TranslationBase translation = Translation(CultureInfoHelper.GetCultureInfo(admin));

        var data = (MergeCommandData?)await _mergeDialog.LoadCommandAsync(ids, admin.Id);
        if (data is null)
        {
            _logger.LogWarning("Unable to locate merge dialog: {ids}", ids);
            return;
        }

        if (callbackQuery.From.Id != data.InitiatorId)
        {
            _logger.LogWarning(
                "Unexpected confirming person for merge: {fromId}.",
                callbackQuery.From.Id);
            return;
        }

        // The key after the toggle prefix must already exist in FieldTakeFromSource; an unknown or
        // missing key is logged and the press ignored.
        if (!Helper.TryParseCallbackLink(callbackQuery.Data, MERGE_TOGGLE_FIELD, out string? key)
            || key is null
            || !data.FieldTakeFromSource.TryGetValue(key, out bool takeFromSource))
        {
            _logger.LogWarning(
                "Unable to parse merge toggle callback: {data}.",
                callbackQuery.Data);
            return;
        }

        // Example: a field set to false (keep the destination's value) becomes true (take the
        // source's); the change lives only in this loaded object until UpdateAsync saves it below.
        data.FieldTakeFromSource[key] = !takeFromSource;

        PlayerModel source;
        PlayerModel destination;
        // Players are reloaded because the text and keyboard are rebuilt from their current
        // values. If one is gone, the method returns before saving, so the flip above is discarded
        // and the callback stays unanswered.
        try
        {
            (source, destination) = await _playerService.PreviewMergeAsync(
                data.PlayerId1,
                data.PlayerId2,
                cancellationToken);
        }
        catch (PlayerNotFoundException exception)
        {
            _logger.LogWarning(
                exception,
                "Merge toggle: player not found ({id1}, {id2})",
                data.PlayerId1,
                data.PlayerId2);
            return;
        }

        AddDeferred(_bot.SafeAnswerCallbackQuery(
            _logger,
            callbackQuery.Id,
            cancellationToken: cancellationToken));

        string replyText = BuildConfirmationText(source, destination, translation);
        InlineKeyboardMarkup markup = BuildKeyboard(source, destination, data, translation);

        Message? edited = await _bot.SafeEditMessageText(
            _logger,
            ids.ChatId,
            ids.MessageId!.Value,
            replyText,
            parseMode: ParseMode.Html,
            linkPreviewOptions: LinkPreviewOptions.Disabled,
            replyMarkup: markup,
            cancellationToken: cancellationToken);

        // SafeEditMessageText can yield null, in which case the original message's ids are used;
        // either way the toggled choices are saved against the prompt.
        await _mergeDialog.UpdateAsync(
            (edited ?? message).GetTelegramIds(),
            (edited ?? message).Id,
            data,
            admin.Id);
    }

    private string BuildConfirmationText(
        PlayerModel source,
        PlayerModel destination,
        TranslationBase translation)
    {
        HandModel sourceHand = source.Hand(DefaultRatingType);
        HandModel destinationHand = destination.Hand(DefaultRatingType);

        string text = translation.Merge_confirmation_header + "\n\n";
        text += string.Format(
            translation.Merge_source_template,
            sourceHand.ToHistoryLink(BotName),
            source.Id,
            sourceHand.Rating,
            sourceHand.Games) + "\n\n";
        text += string.Format(
            translation.Merge_destination_template,
            destinationHand.ToHistoryLink(BotName),
            destination.Id,
            destinationHand.Rating,
            destinationHand.Games) + "\n";

        // Checks games in every hand, not only the default rating type. Example: a source with 0
        // games in all hands and a destination with 12 gives no warning.
        bool bothHaveRatingGames = source.Hands.Any(h => h.Games != 0)
            && destination.Hands.Any(h => h.Games != 0);
        if (bothHaveRatingGames)
        {
            text += "\n" + translation.Merge_warning_rating_not_recalculated;
        }

        return text;
    }

    private static InlineKeyboardMarkup BuildKeyboard(
        PlayerModel source,
        PlayerModel destination,
        MergeCommandData data,
        TranslationBase translation)
    {
        // Maps source and destination back to command order, so the left button always shows
        // PlayerId1's value and the right PlayerId2's, whichever the service chose as source.
        var player1 = source.Id == data.PlayerId1 ? source : destination;
        var player2 = source.Id == data.PlayerId1 ? destination : source;

        List<InlineKeyboardButton[]> buttons = [];

        foreach (MergeFieldDescriptor field in MergeFields.Overridable)
        {
            object? value1 = field.GetValue(player1);
            object? value2 = field.GetValue(player2);
            // object.Equals treats two nulls as equal, so fields where both players hold the same
            // value, including both empty, get no row and cannot be toggled.
            if (Equals(value1, value2))
            {
                continue;
            }

            // A key absent from the dictionary counts as false, meaning the destination's value is
            // kept.
            bool takeFromSource = data.FieldTakeFromSource.TryGetValue(field.Key, out bool overridden)
                && overridden;
            PlayerModel survivingPlayer = takeFromSource ? source : destination;

            buttons.Add(
            [
                BuildFieldButton(field, player1, value1, survivingPlayer, translation),
                BuildFieldButton(field, player2, value2, survivingPlayer, translation)
            ]);
        }

        // The final Yes/No row always follows the field rows; its callback data is the bare
        // constant with no suffix.
        buttons.Add(
        [
            new InlineKeyboardButton(translation.ButtonYes)
            {
                CallbackData = MERGE_CONFIRMED
            },
            new InlineKeyboardButton(translation.ButtonNo)
            {
                CallbackData = MERGE_DISCARDED
            }
        ]);

        return new InlineKeyboardMarkup(buttons);
    }

    private static bool DefaultTakeFromSource(
        MergeFieldDescriptor field,
        PlayerModel source,
        PlayerModel destination)
    {
        // Email prefers a verified address: a verified source wins, otherwise a verified
        // destination wins; if neither is verified, the general rule below applies.
        if (field.Key == nameof(PlayerModel.Email))
        {
            if (source.IsEmailVerified) return true;
            if (destination.IsEmailVerified) return false;
        }

        // Takes the source only when it fills a gap. Example: a null destination value and a set
        // source value give true; both set, or a null source, give false, keeping the destination.
        return field.GetValue(destination) is null && field.GetValue(source) is not null;
    }

    private static InlineKeyboardButton BuildFieldButton(
        MergeFieldDescriptor field,
        PlayerModel player,
        object? value,
        PlayerModel survivingPlayer,
        TranslationBase translation)
    {
        // The icon marks the button of the player whose value will survive, matched by id.
        string mark = player.Id == survivingPlayer.Id ? translation.IconSelected + " " : string.Empty;

        string text = string.Format(
            translation.Merge_field_button_template,
            mark,
            field.Label,
            MergeFields.FormatValue(value, translation));

        // Toggle callback data is the toggle prefix, an underscore and the field key, which
        // ToggleFieldAsync looks up in FieldTakeFromSource.
        return new InlineKeyboardButton(text)
        {
            CallbackData = $"{MERGE_TOGGLE_FIELD}_{field.Key}",
        };
    }
}
