/*
 * Runs a super-admin broadcast as a Telegram dialog across several updates.
 * AskBroadcastMessageAsync asks for the message in a private chat. BroadcastDialogAsync captures
 * that message and posts a confirmation prompt with a language-filter keyboard.
 * ChangeLanguageAsync redraws the keyboard when a language is picked, and BroadcastAsync or
 * DiscardConfirmationAsync ends the dialog. Between steps the BroadcastCommandData is saved in
 * Dialog, keyed by Telegram ids and player id, and each callback reloads it from the ids of the
 * message that holds the pressed button. Most side-effect calls are queued with AddDeferred, while
 * the copy loop and the final notice are awaited directly.
 */
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Telegram.Bot;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Translations;
using ALDENO.Types;

using static ALDENO.Actions.ActionsBase;

namespace ALDENO.Actions
{
    public class BroadcastAction(
        ILogger<BroadcastAction> _logger,
        IDbService database,
        BotSettings botSettings,
        ITelegramBotClient _botClient,
        IChatService _chatService,
        Dialog _dialog) : ActionsBase(_logger, database, botSettings)
    {
        /// <summary>
        /// Callback data values for the keyboard buttons; the language value is only a prefix,
        /// joined to a language name with an underscore by GetChangeLanguageLink.
        /// </summary>
        public const string BROADCAST_CONFIRMED = "BroadcastConfirmed";
        public const string CHANGE_LANGUAGE = "ChangeLanguage";
        public const string BROADCAST_DISCARDED = "BroadcastDiscarded";

        public virtual async Task AskBroadcastMessageAsync(Message message, PlayerModel player,
            BroadcastCommandData command, CancellationToken cancellationToken)
        {
            // Messages from group chats are ignored with no reply, so the dialog can only start in
            // a private chat.
            if (message.Chat.Type != ChatType.Private)
            {
                return;
            }

            TranslationBase translation = Translation();

            // A player who is not a super admin gets a queued personal refusal, and no dialog is
            // stored.
            if (!IsSuperAdmin(player))
            {
                AddDeferred(SafeRespondPersonalMessage(_botClient, player, translation.Not_allowed_user, cancellationToken));
                return;
            }

            Message askForMessageMessage = await _botClient.RespondInChat(
                message,
                translation.Broadcast_ask_message,
                translation.Broadcast_sample_message,
                cancellationToken);

            // The prompt's id becomes the dialog key; TelegramUserId!.Value throws
            // InvalidOperationException if the player has no Telegram user id.
            await _dialog.UpdateAsync(
                confirmationIds: new TelegramIds(
                    player.TelegramUserId!.Value,
                    message.Id,
                    null),
                messageId: askForMessageMessage.Id,
                command: command,
                playerId: player.Id);
        }

        public async Task BroadcastDialogAsync(Message message,
            BroadcastCommandData command,
            PlayerModel player,
            CancellationToken cancellationToken)
        {
            User? from = message.From;
            // The ??= keeps the first captured message, so a later pass through this dialog does
            // not replace the content that BroadcastAsync will copy.
            command.Message ??= message;

            TranslationBase translation = Translation();

            // A previously recorded bot response in this chat is removed in the background before
            // the new prompt is sent.
            if (command.DialogRespondId is not null)
            {
                TelegramIds telegramIds = message.GetTelegramIds();
                telegramIds.MessageId = command.DialogRespondId;

                AddDeferred(_botClient.TryRemoveMessage(_logger, telegramIds, cancellationToken));
            }

            // A command that is already confirmed gets no new prompt here.
            if (!command.IsConfirmed)
            {
                InlineKeyboardMarkup inlineKeyboardMarkup = await GenerateKeyboardAsync(command, translation);

                Message askForConfirmationMessage = await _botClient.RespondInChat(
                    message,
                    translation.Broadcast_ask_confirmation,
                    inlineKeyboardMarkup,
                    cancellationToken);

                // The dialog is re-keyed to the confirmation message, so the callbacks from its
                // buttons can load this command.
                await _dialog.UpdateAsync(
                    confirmationIds: new TelegramIds(
                        from!.Id,
                        messageId: command.DialogRespondId,
                        null),
                    messageId: askForConfirmationMessage.Id,
                    command: command,
                    playerId: player.Id);
            }
        }

        private async Task<InlineKeyboardMarkup> GenerateKeyboardAsync(
            BroadcastCommandData command,
            TranslationBase translation)
        {
            // The language rows come first, and the single Yes/No row is then concatenated beneath
            // them.
            InlineKeyboardMarkup inlineKeyboardMarkup = await GenerateLanguagesKeyboardAsync(command.LanguageCode, translation);
            InlineKeyboardMarkup actionsKeyboard = new(
                new InlineKeyboardButton(translation.ButtonYes)
                {
                    CallbackData = BROADCAST_CONFIRMED,
                },
                new InlineKeyboardButton(translation.ButtonNo)
                {
                    CallbackData = BROADCAST_DISCARDED,
                });

            inlineKeyboardMarkup.InlineKeyboard = inlineKeyboardMarkup.InlineKeyboard.Concat(actionsKeyboard.InlineKeyboard);
            return inlineKeyboardMarkup;
        }

        private async Task<InlineKeyboardMarkup> GenerateLanguagesKeyboardAsync(
            LanguageCode? selectedLanguage,
            TranslationBase translation)
        {
            // Inaccessible chats are left out of the counts. For example, chats coded en, en and
            // de, with the de chat inaccessible, give {en: 2}, so All shows (2) and the de button
            // shows (0).
            var allowedChats = await _chatService.GetAllowedChatsAsync();
            var chatCounts = allowedChats
                .Where(c => !c.IsInaccessible)
                .GroupBy(c => c.LanguageCode)
                .ToDictionary(g => g.Key, g => g.Count());

            int totalCount = chatCounts.Values.Sum();
            LanguageCode[] allLanguages = Enum.GetValues<LanguageCode>();
            List<InlineKeyboardButton[]> rows = [];
            List<InlineKeyboardButton> currentRow = new(3);
            // The All button carries the selected icon only when no language is chosen.
            string selectedLanguagePrefix = selectedLanguage is null
                ? translation.IconSelected
                : string.Empty;

            currentRow.Add(new InlineKeyboardButton($"{selectedLanguagePrefix}{translation.All} ({totalCount})")
            {
                CallbackData = GetChangeLanguageLink(),
            });

            foreach (LanguageCode lang in allLanguages)
            {
                // A row is flushed before a button is added once it holds three buttons. For
                // example, All plus five languages gives two rows of three, and the remainder
                // after the loop is added as a final row.
                if (currentRow.Count == 3)
                {
                    rows.Add([.. currentRow]);
                    currentRow.Clear();
                }

                selectedLanguagePrefix = selectedLanguage == lang
                    ? translation.IconSelected
                    : string.Empty;

                // A chat counts toward a language only if its stored code string equals the enum
                // name exactly, because the dictionary uses the default comparer.
                int count = GetCount(lang.ToString(), chatCounts);
                string btnText = $"{selectedLanguagePrefix}{lang} ({count})";
                currentRow.Add(new InlineKeyboardButton(btnText)
                {
                    CallbackData = GetChangeLanguageLink(lang),
                });
            }

            if (currentRow.Count > 0)
            {
                rows.Add([.. currentRow]);
            }

            return new InlineKeyboardMarkup(rows);

            static int GetCount(string langKey, Dictionary<string, int> chatCounts)
                => chatCounts.TryGetValue(langKey, out int count) ? count : 0;
        }

        /// <summary>
        /// A null language interpolates as an empty string, so the All link is "ChangeLanguage_"
        /// and ChangeLanguageAsync compares against that exact value.
        /// </summary>
        private static string GetChangeLanguageLink(LanguageCode? language = null)
        {
            return $"{CHANGE_LANGUAGE}_{language}";
        }

        public async Task BroadcastAsync(CallbackQuery callbackQuery,
            PlayerModel player,
            CancellationToken cancellationToken)
        {
            long fromId = callbackQuery.From.Id;
            Message? message = callbackQuery.Message;

            TelegramIds telegramIds = message.GetTelegramIds();

            // The direct cast throws InvalidCastException if a command of a different type is
            // stored under these ids.
            AbstractCommandModel? commandStd = await _dialog.LoadCommandAsync(telegramIds, player.Id);
            BroadcastCommandData? command = (BroadcastCommandData?)commandStd;
            if (command is null)
            {
                _logger.LogWarning("Unable to locate broadcast dialog: {ids}", telegramIds);
                return;
            }

            // A press by anyone other than the initiator is logged and ignored, and the callback
            // query is left unanswered.
            if (fromId != command.InitiatorId)
            {
                _logger.LogWarning("Unexpected broadcaster: {message.From.Id}.", message?.From?.Id);
                return;
            }

            command.IsConfirmed = true;

            AddDeferred(_botClient.SafeAnswerCallbackQuery(
                    _logger,
                    callbackQueryId: callbackQuery.Id,
                    text: Translation().Confirmation_accepted,
                    cancellationToken: cancellationToken));

            // IsConfirmed was set just above, so in practice only IsFull() decides whether the
            // broadcast goes ahead.
            if (!command.IsFull() || !command.IsConfirmed)
            {
                _logger.LogWarning("Unexpected broadcasting end.");
                return;
            }

            // The prompt is edited in place with its own text and entities and no keyboard
            // argument.
            AddDeferred(_botClient.SafeEditMessageText(
                _logger,
                chatId: fromId,
                messageId: message.Id,
                text: message.Text,
                entities: message.Entities,
                cancellationToken: cancellationToken));

            // The dialog is completed before any chat receives a copy.
            await _dialog.CompleteAsync(
                telegramIds,
                messageId: message.Id,
                command: command,
                playerId: player.Id);

            // When a language is set, only chats with that exact code string remain; inaccessible
            // chats are then dropped. With no language, every accessible allowed chat receives the
            // broadcast.
            var chatSettings = await _chatService.GetAllowedChatsAsync(true);
            if (command.LanguageCode is not null)
            {
                chatSettings = [.. chatSettings.Where(ch => ch.LanguageCode == command.LanguageCode.ToString())];
            }
            chatSettings = [.. chatSettings.Where(ch => !ch.IsInaccessible)];

            foreach (ChatModel setting in chatSettings)
            {
                try
                {
                    // Chats receive the copies one at a time, in sequence, each going to that
                    // chat's default topic, taken from the chat where the broadcast message was
                    // captured.
                    await _botClient.CopyMessage(
                        chatId: setting.TelegramChatId,
                        fromChatId: command.Message.Chat.Id,
                        messageId: command.Message.Id,
                        messageThreadId: setting.DefaultTopicId,
                        cancellationToken: cancellationToken);
                }
                catch (Exception ex)
                {
                    // A failure for one chat does not stop the loop. It is logged, reported to the
                    // admin, and a chat-not-found error marks the chat inaccessible, so later
                    // counts and broadcasts skip it.
                    string message2 = $"Unable send the message to chat \"{setting.Name}\" ({setting.TelegramChatId}): {ex.Message}";
                    _logger.LogError(ex, "{error}", message2);
                    AddDeferred(SafeRespondPersonalMessage(_botClient, fromId, message2, cancellationToken));
                    if (ex is ApiRequestException aex && aex.IsChatNotFound())
                    {
                        AddDeferred(_chatService.SetChatInaccessibleAsync(setting.TelegramChatId, true));
                    }
                }
            }

            // The finish notice is awaited and sent even when some copies failed.
            await SafeRespondPersonalMessage(_botClient, fromId, Translation().Broadcast_finished, cancellationToken);
        }

        public async Task ChangeLanguageAsync(CallbackQuery callbackQuery,
            PlayerModel player,
            CancellationToken cancellationToken)
        {
            // Callback data that does not parse as a language throws; the "All" link with its
            // empty suffix stands for no language.
            LanguageCode? languageCode = null;
            if (callbackQuery.Data != GetChangeLanguageLink())
            {
                if (!Helper.TryParseCallbackLink<LanguageCode>(callbackQuery.Data!, CHANGE_LANGUAGE, out LanguageCode code))
                {
                    throw new ArgumentException($"Unable to parse callback data: {callbackQuery.Data}", nameof(callbackQuery));
                }
                languageCode = code;
            }

            TelegramIds telegramIds = callbackQuery.Message.GetTelegramIds();
            AbstractCommandModel? abstractCommand = await _dialog.LoadCommandAsync(telegramIds, player.Id);
            BroadcastCommandData? command = (BroadcastCommandData?)abstractCommand;
            if (command is null)
            {
                _logger.LogWarning("Unable to locate broadcast dialog: {ids}", telegramIds);
                return;
            }

            // A null value here means all languages; the keyboard is rebuilt so the selected icon
            // moves to the chosen button.
            command.LanguageCode = languageCode;
            TranslationBase translation = Translation();
            InlineKeyboardMarkup inlineKeyboardMarkup = await GenerateKeyboardAsync(command, translation);

            Message? message = await _botClient.SafeEditMessageText(
                _logger,
                chatId: callbackQuery.From.Id,
                messageId: callbackQuery.Message.Id,
                text: translation.Broadcast_ask_confirmation,
                replyMarkup: inlineKeyboardMarkup,
                cancellationToken: cancellationToken);

            // The dialog is re-keyed only when the edit returns a message, and if the result is
            // null the stored command is not saved.
            if (message is not null)
            {
                await _dialog.UpdateAsync(
                    confirmationIds: new TelegramIds(
                        callbackQuery.From.Id,
                        command.DialogRespondId,
                        null),
                    messageId: message.Id,
                    command: command,
                    playerId: player.Id);
            }
        }

        public async Task DiscardConfirmationAsync(CallbackQuery callbackQuery,
            PlayerModel player,
            CancellationToken cancellationToken)
        {
            long fromId = callbackQuery.From.Id;
            Message? message = callbackQuery.Message;
            TelegramIds telegramIds = message.GetTelegramIds();

            AbstractCommandModel? commandStd = await _dialog.LoadCommandAsync(telegramIds, player.Id);
            BroadcastCommandData? command = (BroadcastCommandData?)commandStd;
            if (command is null)
            {
                _logger.LogWarning("Unable to locate broadcast dialog: {ids}", telegramIds);
                return;
            }

            // As in BroadcastAsync, only the initiator may discard the broadcast.
            if (fromId != command.InitiatorId)
            {
                _logger.LogWarning("Unexpected broadcaster: {fromId}.", fromId);
                return;
            }

            AddDeferred(_botClient.SafeAnswerCallbackQuery(
                    _logger,
                    callbackQueryId: callbackQuery.Id,
                    text: Translation().Confirmation_accepted,
                    cancellationToken: cancellationToken));

            // The prompt's text is replaced by the rejection notice, and the dialog completes
            // without anything being sent to the chats.
            AddDeferred(_botClient.SafeEditMessageText(
                _logger,
                chatId: fromId,
                messageId: message.Id,
                text: Translation().Broadcast_reject,
                cancellationToken: cancellationToken));

            await _dialog.CompleteAsync(
                telegramIds,
                message.Id,
                command,
                player.Id);
        }
    }
}
