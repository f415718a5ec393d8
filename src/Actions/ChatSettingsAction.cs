/*
 * Runs the bot's per-chat lifecycle and the private settings menu that chat administrators drive
 * through inline buttons. When the bot joins a group, it records the chat and registers the owner,
 * plus the inviting player, as administrators. It may then post a welcome with a permissions check
 * and report to the configured super admin; when the bot is removed, the chat is flagged
 * inaccessible. Most single-chat handlers resolve the chat through GetSettingsAsync, which returns
 * only chats the acting player administers, and then redraw a screen, usually by editing the
 * callback's message. Callback data is built as prefix_chatId[_param] by the Get...Link helpers
 * and read back by ParseChatId or ParseChatIdAny with the matching constant. The location and
 * topic edits keep their state in the Dialog, keyed by the prompt message's ids, until
 * CompleteAsync closes it.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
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
using ALDENO.Services;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Actions
{
    /// <summary>
    /// Builds on ActionsBase for AddDeferred, Translation, CurrentCultureInfo, BotName,
    /// DefaultRatingType and the super-admin SafeRespondPersonalMessage. Tasks handed to
    /// AddDeferred are not awaited here, so a failure inside them does not stop the handler that
    /// queued them.
    /// </summary>
    public class ChatSettingsAction : ActionsBase
    {

        /// <summary>
        /// Explicit link request. In a private chat it sends a deferred refusal and stops.
        /// Otherwise it runs the shared link path for the group the message came from, with the
        /// welcome enabled, and passes the message's topic and sender as the delivery fallback.
        /// </summary>
        public async Task LinkBotWithChatAsync(Message message, PlayerModel player, Chat chat, CancellationToken cancellationToken)
        {
            var translation = Translation();
            if (message.Chat.Type == ChatType.Private)
            {
                AddDeferred(_botClient.RespondInChat(message, translation.Not_PM_command, cancellationToken: cancellationToken));
                return;
            }

            await LinkBotWithChatCoreAsync(message.Chat.Id, chat, player, message.GetTopicId(), message.From?.Id, sendWelcome: true, cancellationToken);
        }

        /// <summary>
        /// Shared path: registers the chat, seeds default admins, and (optionally) posts the
        /// "bot linked" welcome message with a link confirmation + permissions check.
        /// </summary>
        private async Task LinkBotWithChatCoreAsync(long telegramChatId, Chat chat, PlayerModel? player, int? topicId, long? fallbackUserId, bool sendWelcome, CancellationToken cancellationToken)
        {
            var translation = Translation();

            // Registers the chat before any administrator entries are added below. chat.Title is
            // passed with the null-forgiving operator, so a chat with no title passes null
            // through.
            await _chatService.AddChatAsync(telegramChatId, chat.Title!, chat.GetChatUrl());

            // The administrator list is fetched once and reused for two things: seeding admins and
            // the bot's own permission check in the welcome. A failure here is not caught, so the
            // method ends before any welcome.
            var admins = await _botClient.GetChatAdministrators(telegramChatId, cancellationToken: cancellationToken);
            var chatLink = chat.CreateChatLink();
            await AddDefaultAdminsAsync(telegramChatId, admins, player, cancellationToken);

            // Join service messages handled by OnBotMemberChangedAsync pass sendWelcome false and
            // stop after registration.
            if (!sendWelcome)
                return;

            // Only the welcome delivery is guarded. If it throws, the super admin gets a deferred
            // private note with the chat link, and with the fallback user when one was known.
            try
            {
                await SendChatLinkConfirmationAsync(telegramChatId, topicId, fallbackUserId, translation, chatLink, admins, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Failed to send welcome message both to chat {ChatId} and chat admin {sender}", [telegramChatId, fallbackUserId]);
                var text = fallbackUserId.HasValue
                    ? $"⚠️ Failed to send welcome message to {chatLink} (chat {telegramChatId}) and in PM to user {fallbackUserId}. The topic might be closed or there's a permission issue."
                    : $"⚠️ Failed to send welcome message to {chatLink} (chat {telegramChatId}). No fallback user was available. The topic might be closed or there's a permission issue.";
                AddDeferred(SafeRespondPersonalMessage(_botClient, _botSettings.Configuration.SuperAdmin, text, cancellationToken));
            }
        }

        /// <summary>
        /// Without a topic id, the linked message and any permission warning go straight to the
        /// chat, and exceptions reach LinkBotWithChatCoreAsync. With a topic id, it tries the
        /// chat's topic first and then the fallback user's private chat. It stops at the first
        /// target where both sends succeed.
        /// </summary>
        private async Task SendChatLinkConfirmationAsync(long telegramChatId, int? topicId, long? fallbackUserId, TranslationBase translation, string chatLink, ChatMember[] admins, CancellationToken cancellationToken)
        {
            if (!topicId.HasValue)
            {
                await _botClient.SendMessage(telegramChatId, translation.Chat_bot_linked,
                    replyMarkup: new ReplyKeyboardRemove(),
                    cancellationToken: cancellationToken);
                var warning = BuildWelcomePermissionsWarning(admins, translation);
                if (!string.IsNullOrEmpty(warning))
                    await _botClient.SendMessage(telegramChatId, warning, cancellationToken: cancellationToken);
                return;
            }

            // Try forum-topic path, then fall back to PM to the admin chatting in the group.
            var targets = new List<long>(2) { telegramChatId };
            // With no fallback user the list holds only the chat, so a topic failure is rethrown
            // after one attempt.
            if (fallbackUserId.HasValue)
                targets.Add(fallbackUserId.Value);

            Exception? lastException = null;
            foreach (var target in targets)
            {
                try
                {
                    // The thread id applies only when sending to the group; it is null for the
                    // private fallback target.
                    await _botClient.SendMessage(target, translation.Chat_bot_linked,
                        messageThreadId: target == telegramChatId ? topicId : null,
                        replyMarkup: new ReplyKeyboardRemove(),
                        cancellationToken: cancellationToken);
                    // If the linked message succeeds but the warning send throws, the catch moves
                    // on to the next target, which then gets both messages.
                    var warning = BuildWelcomePermissionsWarning(admins, translation);
                    if (!string.IsNullOrEmpty(warning))
                        await _botClient.SendMessage(target, warning,
                            messageThreadId: target == telegramChatId ? topicId : null,
                            cancellationToken: cancellationToken);
                    return;
                }
                catch (Exception ex)
                {
                    // Try next target before giving up.
                    _logger.LogInformation(ex, "Failed to send welcome message to {ChatId} or chat admin {sender}.", telegramChatId, fallbackUserId);
                    lastException = ex;
                }
            }

            // Control reaches here only after every target failed. Because the list always holds
            // the chat id, lastException is set by then, and rethrowing hands the failure to the
            // caller's catch.
            if (lastException != null)
                throw lastException;
        }

        /// <summary>
        /// Finds the bot's own entry among the fetched administrators. If the bot is absent, or its
        /// entry is not a ChatMemberAdministrator, permissions is null and BuildPermissionsText
        /// fails all three checks. An empty result means no warning is sent.
        /// </summary>
        private string BuildWelcomePermissionsWarning(ChatMember[] admins, TranslationBase translation)
        {
            var permissions = admins.FirstOrDefault(m => m.User.Id == _botClient.BotId) as ChatMemberAdministrator;
            var permissionsText = BuildPermissionsText(permissions, translation, out var allGranted);
            return allGranted ? string.Empty : string.Format(translation.Chat_bot_linked_permissions_warning, permissionsText);
        }

        /// <summary>
        /// Service-message handler. Creation and new-member messages relink the chat without a
        /// welcome; any other message type that reaches this method is treated as the bot's
        /// removal. The sender is assumed non-null, and the culture comes from that player and the
        /// chat's stored language.
        /// </summary>
        public async Task OnBotMemberChangedAsync(Message message, CancellationToken cancellationToken)
        {
            var chatId = message.Chat.Id;
            var player = await message.From!.GetOrCreatePlayerAsync(_database, chatId, cancellationToken);
            var language = await _chatService.GetChatLanguage(chatId);
            CurrentCultureInfo = CultureInfoHelper.GetCultureInfo(player, language);

            switch (message.Type)
            {
                case MessageType.NewChatMembers:
                case MessageType.GroupChatCreated:
                case MessageType.SupergroupChatCreated:
                    {
                        _logger.LogInformation($"The bot has been added to new chat {chatId} by {message.From}");
                        var chatInfo = await _botClient.GetChat(chatId, cancellationToken: cancellationToken);
                        // The chat is reactivated before linking, so a chat that was flagged on an
                        // earlier removal is usable again.
                        await _chatService.ReactivateChatAsync(chatId);
                        await LinkBotWithChatCoreAsync(chatId, chatInfo, player, message.GetTopicId(), message.From?.Id, sendWelcome: false, cancellationToken);
                        break;
                    }
                default:
                    {
                        _logger.LogInformation($"The bot has been removed from the chat {chatId} by {message.From}");
                        // Removal keeps the chat's records and only sets the inaccessible flag,
                        // which ShowChatListAsync then counts in its inaccessible section.
                        await _chatService.SetChatInaccessibleAsync(chatId, true);
                        var chat = message.Chat;
                        // The super-admin report carries the chat type, a link to the chat and a
                        // history link to the acting player's hand.
                        var text = string.Format(Translation().Chat_removed_report, chat.Type, chat.CreateChatLink(), player.Hand(DefaultRatingType).ToHistoryLink(BotName));
                        AddDeferred(SafeRespondPersonalMessage(_botClient, _botSettings.Configuration.SuperAdmin, text, cancellationToken));
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles my_chat_member updates when the bot has been added to a chat.
        /// </summary>
        public async Task OnBotAddedViaMyChatMemberAsync(ChatMemberUpdated update, CancellationToken cancellationToken)
        {
            // my_chat_member variant of the join path. It reports to the super admin, lists the
            // chat's administrators to them, and then reactivates and links the chat with the
            // welcome enabled. No topic id is passed, so the welcome goes straight to the chat.
            var chatId = update.Chat.Id;
            var initiator = update.From;
            // An update without a sender gets no player. The culture then comes from the chat
            // language alone, and the default-admin step can add only the owner.
            var player = initiator != null
                ? await initiator.GetOrCreatePlayerAsync(_database, chatId, cancellationToken)
                : null;
            var language = await _chatService.GetChatLanguage(chatId);
            CurrentCultureInfo = (player is null ? null : CultureInfoHelper.GetCultureInfo(player, language)) ?? CultureInfoHelper.GetCultureInfo(language);

            ChatFullInfo chatInfo;
            // If the chat cannot be fetched, nothing is reported, reactivated or stored; the
            // failure is only logged.
            try
            {
                chatInfo = await _botClient.GetChat(chatId, cancellationToken: cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Unable to resolve chat {ChatId} for my_chat_member linking", chatId);
                return;
            }

            _logger.LogInformation($"The bot has been added to new chat {chatId} by {initiator}");

            // The link prefers the player's history link, then a plain user link, then a dash when
            // no initiator is known.
            var userLink = player?.Hand(DefaultRatingType).ToHistoryLink(BotName) ?? initiator?.ToUserLink() ?? "-";
            var text = string.Format(Translation().Chat_added_report, chatInfo.Type, chatInfo.CreateChatLink(), userLink, chatInfo.Description, chatInfo.InviteLink);
            AddDeferred(SafeRespondPersonalMessage(_botClient, _botSettings.Configuration.SuperAdmin, text, cancellationToken));

            // Awaited before linking, so its one-message-per-admin loop runs to the end before the
            // chat is registered.
            await ReportChatAdminsAsync(chatId, cancellationToken);

            await _chatService.ReactivateChatAsync(chatId);
            await LinkBotWithChatCoreAsync(chatId, chatInfo, player, null, initiator?.Id, sendWelcome: true, cancellationToken);
        }

        /// <summary>
        /// Sends the super admin one awaited message per administrator, with a link and the member
        /// status. Human administrators are looked up or created as players along the way, so this
        /// also creates player records; bots get a plain user link.
        /// </summary>
        private async Task ReportChatAdminsAsync(long chatId, CancellationToken cancellationToken)
        {
            var admins = await _botClient.GetChatAdministrators(chatId, cancellationToken: cancellationToken);
            foreach (var admin in admins)
            {
                string link;
                if (admin.User.IsBot)
                {
                    link = admin.User.ToUserLink();
                }
                else
                {
                    var player = await admin.User.GetOrCreatePlayerAsync(_database, chatId, cancellationToken);
                    link = player.Hand(DefaultRatingType).ToHistoryLink(BotName);
                }

                await SafeRespondPersonalMessage(_botClient, _botSettings.Configuration.SuperAdmin, $"{link}, {admin.Status}", cancellationToken);
            }
        }

        /// <summary>
        /// Keeps the stored title and URL in step with a title-change service message; no admin
        /// check is involved.
        /// </summary>
        public async Task ChatTitleChangedAsync(Message message, CancellationToken cancellationToken)
        {
            var chat = message.Chat;
            await _chatService.UpdateChatInfoAsync(chat.Id, chat.Title, chat.GetChatUrl());
        }

        /// <summary>
        /// Telegram marks a group-to-supergroup move with migrate_to_chat_id in the old chat and
        /// migrate_from_chat_id in the new one, so the missing side is filled with the current chat
        /// id. Example: a MigrateToChatId message in chat -42 carrying -1009 gives from -42 and to
        /// -1009.
        /// </summary>
        public async Task MigrateChatAsync(Message message, CancellationToken cancellationToken)
        {
            if (message.Type == MessageType.MigrateFromChatId || message.Type == MessageType.MigrateToChatId)
                await _chatService.MigrateChatAsync(message.MigrateFromChatId ?? message.Chat.Id, message.MigrateToChatId ?? message.Chat.Id, cancellationToken);
            else
                _logger.LogError("Unexpected chat migration call detected: message.Type = '{type}', message.MigrateFromChatId = '{MigrateFromChatId}', message.MigrateToChatId = '{MigrateToChatId}'", message.Type, message.MigrateFromChatId, message.MigrateToChatId);
        }

        /// <summary>
        /// Seeds the bot-side admin list from Telegram: the creator when the fetched list includes
        /// one, and the linking player if that player is a different Telegram user. With no creator
        /// entry nothing is added, not even the player.
        /// </summary>
        private async Task AddDefaultAdminsAsync(long telegramChatId, ChatMember[] admins, PlayerModel? player, CancellationToken cancellationToken = default)
        {
            var owner = admins.FirstOrDefault(u => u.Status == ChatMemberStatus.Creator);
            if (owner is null)
                return;
            var ownerPlayer = await owner.User.GetOrCreatePlayerAsync(_database, telegramChatId, cancellationToken);
            await _chatService.AddChatAdministratorAsync(telegramChatId, ownerPlayer.Id);
            if (player is not null && ownerPlayer.TelegramUserId != player.TelegramUserId)
                await _chatService.AddChatAdministratorAsync(telegramChatId, player.Id);
        }

        /// <summary>
        /// Deletes the menu message the button sat on in the background and sends the list as a
        /// fresh private message instead of editing it.
        /// </summary>
        public async Task ShowChatListAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            AddDeferred(_botClient.TryRemoveMessage(_logger, callbackQuery.Message, cancellationToken));
            await ShowChatListAsync(admin, cancellationToken);
        }

        /// <summary>
        /// Builds the private chat picker: one button per accessible chat plus one summary button
        /// for the inaccessible ones. Example: 5 allowed chats with 2 flagged give the header for 3
        /// chats, three chat buttons and a summary button labelled with 2.
        /// </summary>
        public async Task ShowChatListAsync(PlayerModel admin, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var chats = await _chatService.GetAllowedChatsAsync(false, adminId: admin.Id);
            // With no allowed chats at all, only the not-allowed text is sent, without a keyboard.
            if (chats.Count <= 0)
            {
                var text = string.Format(translation.Settings_chats, translation.Settings_not_allowed);
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, text, cancellationToken);
                return;
            }

            var accessible = chats.Where(c => !c.IsInaccessible).ToList();
            var inaccessibleCount = chats.Count - accessible.Count;

            // The count and the declined noun fill one placeholder; a single chat uses its own
            // header template.
            var word = Helper.NumDeclension(accessible.Count, translation.chat, translation.chats, null);
            var header = string.Format(
                accessible.Count == 1 ? translation.Settings_Choose_1_chat_to_manage : translation.Settings_Choose_chat_to_manage,
                $"{accessible.Count} {word}");
            var text2 = string.Format(translation.Settings_chats, header);
            var buttons = new List<InlineKeyboardButton[]>(accessible.Count + 1);
            foreach (var chat in accessible)
                buttons.Add([new InlineKeyboardButton(chat.Name ?? "") { CallbackData = GetChatSettingsLink(chat) }]);

            // The summary button appears only when at least one chat is flagged, and its callback
            // carries no chat id.
            if (inaccessibleCount > 0)
            {
                var label = string.Format(translation.Settings_inaccessible_section_button, inaccessibleCount);
                buttons.Add([new InlineKeyboardButton(label) { CallbackData = GetShowInaccessibleLink() }]);
            }

            var keyboard = new InlineKeyboardMarkup(buttons);
            await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, text2, cancellationToken, keyboard);
        }

        /// <summary>
        /// Redraws the callback's message as the inaccessible section: one row per flagged chat,
        /// with recheck and forget buttons. Recheck and forget both return here to refresh the
        /// section.
        /// </summary>
        public async Task ShowInaccessibleChatsAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var chats = await _chatService.GetAllowedChatsAsync(false, adminId: admin.Id);
            var inaccessible = chats.Where(c => c.IsInaccessible).ToList();
            // This non-empty check also guards GenerateInaccessibleChatsKeyboard, which reads the
            // first element.
            if (inaccessible.Count == 0)
            {
                // Section went empty (e.g. after a recheck or forget) — go home.
                await ShowChatListAsync(callbackQuery, admin, cancellationToken);
                return;
            }

            var translation = Translation();
            var keyboard = GenerateInaccessibleChatsKeyboard(inaccessible, translation);
            var text = string.Format(translation.Settings_chats, translation.Settings_inaccessible_header);
            await _botClient.SafeEditMessageText(_logger,
                admin.TelegramUserId!, callbackQuery.Message!.Id,
                text, ParseMode.Html,
                linkPreviewOptions: new() { IsDisabled = true },
                replyMarkup: keyboard, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Expects a non-empty list, because the back button takes the first chat's id for its
        /// ShowChatList link.
        /// </summary>
        private static InlineKeyboardMarkup GenerateInaccessibleChatsKeyboard(List<ChatModel> inaccessible, TranslationBase translation)
        {
            var buttons = new List<InlineKeyboardButton[]>(inaccessible.Count + 1);
            foreach (var chat in inaccessible)
            {
                buttons.Add(
                [
                    new InlineKeyboardButton(string.Format(translation.Settings_inaccessible_recheck_button, chat.Name ?? "")) { CallbackData = GetRecheckLink(chat) },
                    new InlineKeyboardButton(translation.Settings_inaccessible_forget_button) { CallbackData = GetForgetChatLink(chat) }
                ]);
            }

            buttons.Add([new InlineKeyboardButton(translation.Settings_Action_Back_to_chat_list) { CallbackData = GetShowChatListLink(inaccessible[0]) }]);
            return new InlineKeyboardMarkup(buttons);
        }

        /// <summary>
        /// Probes the chat with GetChatMember. If the chat answers, the flag is cleared, the chat
        /// is reloaded and its settings card replaces the section. If not, TryVerifyChatAccessAsync
        /// has already re-flagged it, so the admin gets an alert and the section is redrawn.
        /// </summary>
        public async Task RecheckInaccessibleChatAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var chatId = ParseChatId(callbackQuery, RECHECK_INACCESSIBLE);
            var settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            var stillReachable = await TryVerifyChatAccessAsync(settings.TelegramChatId, cancellationToken);

            if (stillReachable)
            {
                await _chatService.ReactivateChatAsync(settings.TelegramChatId);
                // Reloaded after reactivation so the card is built from the cleared flag rather
                // than the copy loaded above.
                settings = await _chatService.GetChatInfoAsync(telegramChatId: settings.TelegramChatId);
                await ShowChatSettingsInternalAsync(callbackQuery, settings, translation, cancellationToken);
                return;
            }

            // Still inaccessible — tell the admin, then drop back into the section so
            // they can immediately forget or re-select another chat.
            AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, translation.Settings_inaccessible_still_unreachable, showAlert: true, cancellationToken: cancellationToken));
            await ShowInaccessibleChatsAsync(callbackQuery, admin, cancellationToken);
        }

        /// <summary>
        /// Removes only this player from the chat's administrators; the chat record and the other
        /// admins stay. The redraw then shows what GetAllowedChatsAsync still returns for this
        /// player.
        /// </summary>
        public async Task ForgetChatAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var chatId = ParseChatId(callbackQuery, FORGET_CHAT);
            var settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                var translation = Translation();
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            await _chatService.RemoveChatAdministratorAsync(settings.TelegramChatId, admin.Id);
            await ShowInaccessibleChatsAsync(callbackQuery, admin, cancellationToken);
        }

        /// <summary>
        /// Returns true when the bot can currently see <paramref name="telegramChatId"/> via GetChatMember;
        /// marks the chat inaccessible and returns false when the Bot API no longer knows it.
        /// </summary>
        private async Task<bool> TryVerifyChatAccessAsync(long telegramChatId, CancellationToken cancellationToken)
        {
            // Only a chat-not-found API error counts as unreachable; any other exception from
            // GetChatMember reaches the handler.
            try
            {
                await _botClient.GetChatMember(telegramChatId, _botClient.BotId, cancellationToken: cancellationToken);
                return true;
            }
            catch (ApiRequestException ex) when (ex.IsChatNotFound())
            {
                await _chatService.SetChatInaccessibleAsync(telegramChatId, isInaccessible: true);
                return false;
            }
        }

        /// <summary>
        /// Opens the settings card for the chat in a SELECT_CHAT callback. The re-check-permissions
        /// and back-to-settings buttons use the same link, so pressing them rebuilds the card with
        /// fresh permissions.
        /// </summary>
        public async Task ShowChatSettingsAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var chatId = ParseChatId(callbackQuery, SELECT_CHAT);
            var settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            await ShowChatSettingsInternalAsync(callbackQuery, settings, translation, cancellationToken);
        }

        /// <summary>
        /// Edits the callback message into the settings card. If the chat turns out to be gone,
        /// GenerateChatSettingsMessage has already flagged it, and the card is replaced by a notice
        /// with no keyboard.
        /// </summary>
        private async Task ShowChatSettingsInternalAsync(CallbackQuery callbackQuery, ChatModel chat, TranslationBase translation, CancellationToken cancellationToken)
        {
            string text;
            try
            {
                text = await GenerateChatSettingsMessage(chat, translation, cancellationToken);
            }
            catch (ChatNotFoundException)
            {
                await _botClient.SafeEditMessageText(_logger,
                    callbackQuery.From.Id, callbackQuery.Message!.Id,
                    translation.Settings_chat_became_inaccessible, ParseMode.Html,
                    cancellationToken: cancellationToken);
                return;
            }

            var replyMarkup = GenerateChatSettingsKeyboard(chat, translation);
            var result = await _botClient.SafeEditMessageText(_logger,
                callbackQuery.From.Id, callbackQuery.Message!.Id,
                text, ParseMode.Html,
                linkPreviewOptions: new() { IsDisabled = true },
                replyMarkup: replyMarkup, cancellationToken: cancellationToken);
            // A null result from the edit leads to an alert on the callback.
            if (result == null)
                AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, translation.Settings_AnswerCallback_permissions_check_failed, showAlert: true, cancellationToken: cancellationToken));
        }

        /// <summary>
        /// Message-based variant of <see cref="ShowChatSettingsInternalAsync(CallbackQuery, ChatModel, TranslationBase, CancellationToken)"/>.
        /// Used where the settings menu is delivered as a fresh message instead of an edit of a callback message.
        /// </summary>
        private async Task ShowChatSettingsInternalAsync(PlayerModel admin, ChatModel chat, TranslationBase translation, CancellationToken cancellationToken)
        {
            string text;
            try
            {
                text = await GenerateChatSettingsMessage(chat, translation, cancellationToken);
            }
            catch (ChatNotFoundException)
            {
                await _botClient.SendMessage(admin.TelegramUserId!.Value, translation.Settings_chat_became_inaccessible,
                    ParseMode.Html, cancellationToken: cancellationToken);
                return;
            }

            // Sent as a new message in the admin's private chat. The location and topic dialogs
            // use this form, since they have no callback message to edit.
            var replyMarkup = GenerateChatSettingsKeyboard(chat, translation);
            await _botClient.SendMessage(admin.TelegramUserId!.Value, text,
                ParseMode.Html,
                replyMarkup: replyMarkup,
                linkPreviewOptions: new() { IsDisabled = true },
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// The obtaining-admins answer is queued before the settings and administrator lookups. The
        /// admin editor is then drawn from the live Telegram admin list.
        /// </summary>
        public async Task ShowChatAdminsAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, Translation().Settings_AnswerCallback_obtaining_admins, cancellationToken: cancellationToken));
            var chatId = ParseChatId(callbackQuery, EDIT_CHAT_ADMINS);
            var settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, Translation().Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            var chatAdmins = await _botClient.GetChatAdministrators(chatId: settings.TelegramChatId, cancellationToken: cancellationToken);
            await ShowChatAdminsInternalAsync(callbackQuery, admin, chatAdmins, settings, cancellationToken);
        }

        /// <summary>
        /// The callback data carries the chat id and a player id; e.g. AddChatAdmin_42_7 adds
        /// player 7 to chat 42. The settings are reloaded after the add so the editor lists the new
        /// admin among the registered ones.
        /// </summary>
        public async Task AddChatAdminAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            ParseChatIdAny(callbackQuery, ADD_CHAT_ADMIN, out int chatId, out int playerId);
            var settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, Translation().Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            await _chatService.AddChatAdministratorAsync(settings.TelegramChatId, playerId);
            settings = await _chatService.GetChatInfoAsync(telegramChatId: settings.TelegramChatId);

            var chatAdmins = await _botClient.GetChatAdministrators(chatId: settings.TelegramChatId, cancellationToken: cancellationToken);
            await ShowChatAdminsInternalAsync(callbackQuery, admin, chatAdmins, settings, cancellationToken);
        }

        /// <summary>
        /// Refuses to remove the owner. When the player's Telegram id matches the creator in the
        /// live list, it alerts and stops without changing anything.
        /// </summary>
        public async Task RemoveChatAdminAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            ParseChatIdAny(callbackQuery, REMOVE_CHAT_ADMIN, out int chatId, out int playerId);
            var settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, Translation().Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            // Only the id is used for the lookup, with the other arguments false; the result's
            // TelegramUserId is compared against the creator.
            var player = await _playerService.GetPlayerAsync(playerId, false, false, false, cancellationToken);
            var chatAdmins = await _botClient.GetChatAdministrators(chatId: settings.TelegramChatId, cancellationToken: cancellationToken);
            if (chatAdmins.Any(a => a.Status == ChatMemberStatus.Creator && a.User.Id == player.TelegramUserId))
            {
                AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, Translation().Settings_AnswerCallback_unable_remove_owner, showAlert: true, cancellationToken: cancellationToken));
                return;
            }
            await _chatService.RemoveChatAdministratorAsync(settings.TelegramChatId, playerId);

            settings = await _chatService.GetChatInfoAsync(telegramChatId: settings.TelegramChatId);
            // The admin list fetched before the removal is reused for the redraw; only the
            // bot-side settings are reloaded.
            await ShowChatAdminsInternalAsync(callbackQuery, admin, chatAdmins, settings, cancellationToken);
        }

        /// <summary>
        /// Replaces the settings card with a language picker. The chat name is HTML-encoded because
        /// the text goes out with HTML parse mode.
        /// </summary>
        public async Task ShowLanguagesAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var chatId = ParseChatId(callbackQuery, SHOW_CHAT_LANGUAGE);
            var translation = Translation();
            var settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            var replyMarkup = GenerateLanguagesKeyboard(settings, translation);
            var text = string.Format(translation.Settings_Header, System.Net.WebUtility.HtmlEncode(settings.Name));
            text += translation.Settings_Select_languages;
            await _botClient.SafeEditMessageText(_logger,
                admin.TelegramUserId!, callbackQuery.Message!.Id,
                text, ParseMode.Html,
                replyMarkup: replyMarkup, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// One row per supported language. The stored code is parsed case-insensitively, and an
        /// unknown code is treated as en, so en then shows as selected.
        /// </summary>
        private static InlineKeyboardMarkup GenerateLanguagesKeyboard(ChatModel settings, TranslationBase translation)
        {
            var chat = settings;
            var languages = SupportedLanguages.GetNames(translation);
            var buttons = new List<InlineKeyboardButton[]>(languages.Count + 1);
            if (!Enum.TryParse<LanguageCode>(settings.LanguageCode, true, out var currentLanguage))
                currentLanguage = LanguageCode.en;

            foreach (var language in languages)
            {
                // Placeholders: the selection icon (empty unless current), the display name and
                // the code.
                var text = string.Format(translation.Settings_Language_button,
                    currentLanguage == language.Key ? translation.IconSelected : string.Empty,
                    language.Value,
                    language.Key);
                // e.g. SelectChatLanguage_42_en for chat 42.
                buttons.Add([new InlineKeyboardButton(text) { CallbackData = GetSelectLanguagesLink(chat, language.Key) }]);
            }
            buttons.Add([new InlineKeyboardButton(translation.Settings_Action_Back_to_chat_settings) { CallbackData = GetChatSettingsLink(chat) }]);

            return new InlineKeyboardMarkup(buttons);
        }

        /// <summary>
        /// Opens the top-settings screen for a SHOW_TOP_SETTINGS callback once the admin lookup
        /// succeeds.
        /// </summary>
        public async Task ShowTopSettingsAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var chatId = ParseChatId(callbackQuery, SHOW_TOP_SETTINGS);
            var translation = Translation();
            var settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            await ShowTopSettingsAsync(callbackQuery, admin, settings, translation, cancellationToken);
        }

        /// <summary>
        /// Shared by the open handler and both select handlers, so after each change the screen is
        /// redrawn from the values just stored.
        /// </summary>
        private async Task ShowTopSettingsAsync(CallbackQuery callbackQuery, PlayerModel admin, ChatModel settings, TranslationBase translation, CancellationToken cancellationToken)
        {
            var replyMarkup = GenerateTopSettingsKeyboard(settings, translation);
            var text = string.Format(translation.Settings_Header, System.Net.WebUtility.HtmlEncode(settings.Name));
            text += string.Format(translation.Settings_Select_Top, settings.TopInterval, settings.TopLimit);
            await _botClient.SafeEditMessageText(_logger,
                admin.TelegramUserId!, callbackQuery.Message!.Id,
                text, ParseMode.Html,
                replyMarkup: replyMarkup, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Lays out two buttons per row: first every TopInterval name, then each preselected limit,
        /// with the current value marked by IconSelected. The four limits fill two rows. An odd
        /// number of intervals leaves one button on the last interval row, which is flushed before
        /// the limits begin.
        /// </summary>
        private InlineKeyboardMarkup GenerateTopSettingsKeyboard(ChatModel settings, TranslationBase translation)
        {
            var chat = settings;
            var topIntervals = Enum.GetNames<TopInterval>();
            var buttons = new List<InlineKeyboardButton[]>();

            List<InlineKeyboardButton> row2 = new List<InlineKeyboardButton>(2);
            for (int i = 0; i < topIntervals.Length; ++i)
            {
                var text = string.Format(translation.Settings_Action_Top_interval,
                    settings.TopInterval.ToString() == topIntervals[i] ? translation.IconSelected : string.Empty,
                    topIntervals[i]);
                row2.Add(new InlineKeyboardButton(text) { CallbackData = GetEditTopIntervalLink(chat, topIntervals[i]) });
                // A full pair closes a row; e.g. the third button starts a new one.
                if (row2.Count % 2 == 0)
                {
                    buttons.Add(row2.ToArray());
                    row2.Clear();
                }
            }
            if (row2.Count != 0)
                buttons.Add(row2.ToArray());

            row2.Clear();
            for (int i = 0; i < _preselectedTopLimits.Length; ++i)
            {
                var text = string.Format(translation.Settings_Action_Top_limit,
                    settings.TopLimit == _preselectedTopLimits[i] ? translation.IconSelected : string.Empty,
                    _preselectedTopLimits[i]);
                row2.Add(new InlineKeyboardButton(text) { CallbackData = GetEditTopLimitLink(chat, _preselectedTopLimits[i]) });
                if (row2.Count % 2 == 0)
                {
                    buttons.Add(row2.ToArray());
                    row2.Clear();
                }
            }
            if (row2.Count != 0)
                buttons.Add(row2.ToArray());
            buttons.Add([new InlineKeyboardButton(translation.Settings_Action_Back_to_chat_settings) { CallbackData = GetChatSettingsLink(chat) }]);

            return new InlineKeyboardMarkup(buttons);
        }

        /// <summary>
        /// Callback data EditTopInterval_{chat}_{interval name} is parsed into the chat id and a
        /// TopInterval value.
        /// </summary>
        public async Task SelectTopIntervalAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var translation = Translation();
            ChatModel? settings;
            ParseChatIdAny(callbackQuery, EDIT_TOP_INTERVAL, out int chatId, out TopInterval topInterval);
            settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            // Only the interval position is set; the nulls fill the join-messages and language
            // positions. The returned model feeds the redraw.
            settings = await _chatService.UpdateChatSettingsAsync(settings.TelegramChatId, null, null, topInterval);
            await ShowTopSettingsAsync(callbackQuery, admin, settings, translation, cancellationToken);
        }

        public async Task SelectTopLimitAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var translation = Translation();
            ChatModel? settings;
            ParseChatIdAny(callbackQuery, EDIT_TOP_LIMIT, out int chatId, out int topLimit);
            settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            // The limit goes in the fifth position; e.g. EditTopLimit_42_30 stores 30 for chat 42.
            settings = await _chatService.UpdateChatSettingsAsync(settings.TelegramChatId, null, null, null, topLimit);
            await ShowTopSettingsAsync(callbackQuery, admin, settings, translation, cancellationToken);
        }

        public async Task SelectChatLanguageAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            ParseChatIdAny(callbackQuery, SELECT_CHAT_LANGUAGE, out int chatId, out LanguageCode code);
            var settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, Translation().Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            // The chosen code is stored as its enum name, which the pickers later parse back
            // case-insensitively.
            var language = code.ToString();
            settings = await _chatService.UpdateChatSettingsAsync(settings.TelegramChatId, null, language);
            await ShowChatSettingsInternalAsync(callbackQuery, settings, Translation(), cancellationToken);
        }

        public async Task SwitchJoinMessagesAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var chatId = ParseChatId(callbackQuery, SWITCH_JOIN_MESSAGES);
            var settings = await GetSettingsAsync(admin, chatId);
            if (settings is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, Translation().Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            // Flips RemoveJoinMessages based on the value loaded just above, then redraws the
            // card.
            settings = await _chatService.UpdateChatSettingsAsync(settings.TelegramChatId, !settings.RemoveJoinMessages);
            await ShowChatSettingsInternalAsync(callbackQuery, settings, Translation(), cancellationToken);
        }

        /// <summary>
        /// Registers the Telegram owner if needed before drawing, then edits the callback message
        /// into the admin editor.
        /// </summary>
        private async Task ShowChatAdminsInternalAsync(CallbackQuery callbackQuery, PlayerModel admin, ChatMember[] chatAdmins, ChatModel settings, CancellationToken cancellationToken)
        {
            await AddChatOwnerIfMissingAsync(chatAdmins, settings, cancellationToken);
            var replyMarkup = await GenerateAdminListKeyboardAsync(chatAdmins, settings, cancellationToken);
            var text = string.Format(Translation().Settings_Header, System.Net.WebUtility.HtmlEncode(settings.Name));
            text += Translation().Settings_Edit_admins;
            await _botClient.SafeEditMessageText(_logger,
                admin.TelegramUserId!, callbackQuery.Message!.Id,
                text, ParseMode.Html,
                replyMarkup: replyMarkup, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Builds two groups of rows. First come the registered bot admins, each with a passed icon
        /// and a remove link. Then come Telegram administrators who are human, hold
        /// CanDeleteMessages and are not yet registered, each with a failed icon and an add link.
        /// The owner is a ChatMemberOwner rather than a ChatMemberAdministrator, so it never
        /// appears in the add group.
        /// </summary>
        private async Task<InlineKeyboardMarkup> GenerateAdminListKeyboardAsync(ChatMember[] admins, ChatModel settings, CancellationToken cancellationToken = default)
        {
            var chat = settings;
            var buttons = new List<InlineKeyboardButton[]>(admins.Length + 1);
            foreach (var admin in settings.Admins)
            {
                var text = Translation().IconSettingsPassed + " " + admin.ToString(true);
                buttons.Add([new InlineKeyboardButton(text) { CallbackData = GetRemoveAdminLink(chat, admin) }]);
            }

            var allowed = admins.Where(a => !a.User.IsBot).Where(a => a is ChatMemberAdministrator adm && adm.CanDeleteMessages).ToList();
            foreach (var member in allowed)
            {
                if (!settings.Admins.Any(a => a.TelegramUserId == member.User.Id))
                {
                    // Creates a player if this Telegram admin has none, so the add link can carry
                    // a player id.
                    var player = await member.User.GetOrCreatePlayerAsync(_database, chat.TelegramChatId, cancellationToken);
                    var text = Translation().IconSettingsFailed + " " + player.ToString(true);
                    buttons.Add([new InlineKeyboardButton(text) { CallbackData = GetAddAdminLink(chat, player) }]);
                }
            }

            buttons.Add([new InlineKeyboardButton(Translation().Settings_Action_Back_to_chat_settings) { CallbackData = GetChatSettingsLink(chat) }]);

            return new InlineKeyboardMarkup(buttons);
        }

        /// <summary>
        /// Expects the creator in the list; First throws InvalidOperationException when no member
        /// has Creator status. The owner is added only when no registered admin has the owner's
        /// Telegram id.
        /// </summary>
        internal async Task AddChatOwnerIfMissingAsync(ChatMember[] admins, ChatModel settings, CancellationToken cancellationToken = default)
        {
            var member = admins.First(m => m.Status == ChatMemberStatus.Creator);
            if (member is ChatMemberOwner owner && !settings.Admins.Any(a => a.TelegramUserId == owner.User.Id))
            {
                var ownerPlayer = await owner.User.GetOrCreatePlayerAsync(_database, settings.TelegramChatId, cancellationToken);
                await _chatService.AddChatAdministratorAsync(settings.TelegramChatId, ownerPlayer.Id);
                _logger.LogInformation($"Chat {settings} owner {ownerPlayer} has been added to {BotName} administrators.");
            }
        }

        #region [Privates]

        /// <summary>
        /// Admin check for the per-chat handlers. It returns a chat only if its internal Id (not
        /// the Telegram chat id) is among the chats this player administers. It returns null for a
        /// missing id, a null player or a chat outside that list.
        /// </summary>
        private async Task<ChatModel?> GetSettingsAsync(PlayerModel admin, int? chatId)
        {
            if (!chatId.HasValue || admin is null)
                return null;
            return (await _chatService.GetAllowedChatsAsync(false, adminId: admin.Id)).FirstOrDefault(s => s.Id == chatId);
        }

        /// <summary>
        /// Four rows of actions. Re-check permissions reuses the SELECT_CHAT link, so it reopens
        /// this card and queries the bot's membership again.
        /// </summary>
        private static InlineKeyboardMarkup GenerateChatSettingsKeyboard(ChatModel chat, TranslationBase translation)
        {
            return new InlineKeyboardMarkup(
            [
                [
                    new InlineKeyboardButton(translation.Settings_Action_Location_Ask) { CallbackData = GetAskLocationLink(chat) },
                    new InlineKeyboardButton(translation.Settings_Action_Language) { CallbackData = GetLanguagesLink(chat) },
                ],
                [
                    new InlineKeyboardButton(translation.Settings_Action_Edit_admins) { CallbackData = GetEditAdminsLink(chat) },
                    new InlineKeyboardButton(translation.Settings_Action_Re_check_permissions) { CallbackData = GetChatSettingsLink(chat) },
                ],
                [
                    new InlineKeyboardButton(translation.Settings_Action_Top) { CallbackData = GetTopSettingsLink(chat) },
                    new InlineKeyboardButton(translation.Settings_Action_join_messages) { CallbackData = GetJoinMessagesSwitchLink(chat) },
                ],
                [
                    new InlineKeyboardButton(translation.Settings_Action_Back_to_chat_list) { CallbackData = GetShowChatListLink(chat) },
                ]
            ]);
        }

        /// <summary>
        /// Builds the HTML settings card from the bot's current membership and the stored settings.
        /// A chat-not-found error flags the chat inaccessible and turns into ChatNotFoundException
        /// for the callers' catch.
        /// </summary>
        private async Task<string> GenerateChatSettingsMessage(ChatModel chat, TranslationBase translation, CancellationToken cancellationToken)
        {
            ChatMemberAdministrator? permissions;
            try
            {
                // The cast yields null when the bot is not an administrator, which
                // BuildPermissionsText reports as a failed admin check.
                permissions = await _botClient.GetChatMember(chat.TelegramChatId, _botClient.BotId, cancellationToken: cancellationToken) as ChatMemberAdministrator;
            }
            catch (ApiRequestException ex) when (ex.IsChatNotFound())
            {
                await _chatService.SetChatInaccessibleAsync(chat.TelegramChatId, isInaccessible: true);
                throw new ChatNotFoundException(chat.TelegramChatId);
            }

            var permissionsText = BuildPermissionsText(permissions, translation, out _);
            // An unknown stored code is logged and shown as en.
            if (!Enum.TryParse<LanguageCode>(chat.LanguageCode, true, out var currentLanguage))
            {
                _logger.LogWarning("unexpected language detected: " + chat.LanguageCode + ".");
                currentLanguage = LanguageCode.en;
            }
            var languageText = SupportedLanguages.GetName(currentLanguage, translation);
            var joinNotificationsText = chat.RemoveJoinMessages ? translation.Settings_remove_join_messages_YES : translation.Settings_remove_join_messages_NO;
            string locationText;
            if (chat.Location is not null)
            {
                // The address is resolved in the viewer's translation language, and the template
                // also receives the bot name and the internal chat id.
                var coordinate = await _geocoding.GetReadableLocationAsync(chat.Location.Coordinate, translation.LanguageCode);
                locationText = string.Format(translation.Settings_Location_coordinate, BotName, chat.Id, coordinate);
            }
            else
                locationText = translation.Settings_Location_not_set;
            var text = string.Format(translation.Settings_Header, Helper.CreateChatLink(chat.ChatLink, chat.Name));
            // Placeholder order: location, admin count, permissions, language, top interval, top
            // limit, join-messages text.
            text += string.Format(translation.Settings_all_list,
                locationText,
                chat.Admins.Count,
                permissionsText,
                languageText,
                chat.TopInterval,
                chat.TopLimit,
                joinNotificationsText);
            return text;
        }

        /// <summary>
        /// Answers the callback with no text and sends the location prompt as a new private
        /// message.
        /// </summary>
        public async Task AskChatLocationAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var chatId = ParseChatId(callbackQuery, ASK_LOCATION);
            AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, cancellationToken: cancellationToken));
            await AskChatLocationAsync(admin, chatId, cancellationToken);
        }

        /// <summary>
        /// Also used to send the prompt again when a reply carries no location.
        /// </summary>
        private async Task AskChatLocationAsync(PlayerModel admin, int chatId, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var chat = await GetSettingsAsync(admin, chatId);
            if (chat is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            // A one-time, resizable reply keyboard with a single request-location button labelled
            // with the chat name.
            var keyboard = new ReplyKeyboardMarkup(true) { OneTimeKeyboard = true }
                .AddButton(KeyboardButton.WithRequestLocation(string.Format(translation.Settings_Location_Button_Set, chat.Name)));
            var text = translation.Settings_Location_ask_message + translation.Dialog_cancel_advice;
            var prompt = await _botClient.SendMessage(admin.TelegramUserId!, text,
                ParseMode.Html,
                replyMarkup: keyboard,
                linkPreviewOptions: null,
                cancellationToken: cancellationToken);
            // Dialog state holds the target chat, the command, the prompt id and the initiator,
            // keyed by the prompt's ids so the reply can find it.
            LocationCommandData model = new LocationCommandData { ChatId = chat.Id, Command = ASK_LOCATION, DialogRespondId = prompt.Id, InitiatorId = admin.TelegramUserId!.Value };
            await _dialog.UpdateAsync(prompt.GetTelegramIds(), prompt.Id, model, admin.Id);
        }

        /// <summary>
        /// Handles the location reply. A reply without coordinates re-prompts, and a move of more
        /// than LocationShiftWarningThresholdMeters from a stored location asks for confirmation.
        /// Anything else is stored at once, so a chat with no stored location never gets the
        /// confirmation.
        /// </summary>
        public async Task UpdateChatLocationAsync(Message message, PlayerModel admin, LocationCommandData model, CancellationToken cancellationToken)
        {
            if (!model.IsFull())
                throw new ArgumentException("Unexpected LocationCommandData.", nameof(model));

            // Arguments go longitude first; a message without a location passes nulls, and a null
            // point leads to the re-prompt below.
            var location = Geocoding.CreatePoint(message.Location?.Longitude, message.Location?.Latitude);
            if (location is null)
            {
                await AskChatLocationAsync(admin, model.ChatId!.Value, cancellationToken);
                return;
            }

            var translation = Translation();
            var chat = await GetSettingsAsync(admin, model.ChatId);
            if (chat is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            // Big jump from existing location — confirm before committing
            if (chat.Location is not null && HaversineDistanceMeters(chat.Location, location) > LocationShiftWarningThresholdMeters)
            {
                await AskLocationShiftConfirmationAsync(message, admin, model, chat, location, cancellationToken);
                return;
            }

            await CommitChatLocationAsync(message, admin, model, chat, location, translation, cancellationToken);
        }

        /// <summary>
        /// Stores the point and confirms in the private chat while removing the reply keyboard. It
        /// then closes the dialog, notifies the other registered admins and sends a fresh settings
        /// card.
        /// </summary>
        private async Task CommitChatLocationAsync(Message message, PlayerModel admin, LocationCommandData model, ChatModel chat, Point location, TranslationBase translation, CancellationToken cancellationToken)
        {
            // Snapshot admins and chat label before the update.
            var otherAdmins = chat.Admins;
            var chatLink = Helper.CreateChatLink(chat.ChatLink, chat.Name);

            // The stored chat comes back without its admins; the card keeps the chat loaded here.
            chat.Location = (await _chatService.UpdateChatLocationAsync(chat.Id, location, cancellationToken)).Location;

            var reply = await _botClient.SendMessage(message.Chat.Id, translation.Settings_Location_was_set,
                replyMarkup: new ReplyKeyboardRemove(),
                cancellationToken: cancellationToken);
            // The dialog key is the quoted prompt when the reply quoted one, otherwise the
            // message's own ids. On a confirmation callback the message is the confirmation prompt
            // itself.
            await _dialog.CompleteAsync(message.ReplyToMessage is null ? message.GetTelegramIds() : message.ReplyToMessage.GetTelegramIds(), reply.Id, model, admin.Id);

            await NotifyOtherAdminsLocationChangedAsync(admin, chatLink, location, otherAdmins, cancellationToken);

            await ShowChatSettingsInternalAsync(admin, chat, translation, cancellationToken);
        }

        /// <summary>
        /// Each other registered admin with a Telegram id gets a deferred private note in their own
        /// culture; the actor is excluded by Telegram id. The address is geocoded once per
        /// recipient so it appears in that recipient's language.
        /// </summary>
        private async Task NotifyOtherAdminsLocationChangedAsync(PlayerModel actor, string chatLink, Point location, IList<PlayerModel> admins, CancellationToken cancellationToken)
        {
            var recipients = admins.Where(a => a.TelegramUserId != null && a.TelegramUserId != actor.TelegramUserId).ToList();
            if (recipients.Count == 0)
                return;

            var actorLink = actor.Hand(DefaultRatingType).ToHistoryLink(BotName);
            foreach (var recipient in recipients)
            {
                var translation = Translation(CultureInfoHelper.GetCultureInfo(recipient));
                var addressText = await _geocoding.GetReadableLocationAsync(location.Coordinate, translation.LanguageCode);
                var text = string.Format(translation.Settings_Location_changed_notify, actorLink, chatLink, addressText);

                AddDeferred(_botClient.SafeRespondPersonalMessage(_logger, _database, recipient.TelegramUserId!.Value, text, cancellationToken));
            }
        }

        /// <summary>
        /// Shows the old address, the new address and the distance, with confirm and cancel
        /// buttons; e.g. 111195 m prints as 111.2 with the 0.# format.
        /// </summary>
        private async Task AskLocationShiftConfirmationAsync(Message message, PlayerModel admin, LocationCommandData model, ChatModel chat, Point location, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var oldAddress = await _geocoding.GetReadableLocationAsync(chat.Location!.Coordinate, translation.LanguageCode);
            var newAddress = await _geocoding.GetReadableLocationAsync(location.Coordinate, translation.LanguageCode);

            var distanceKm = HaversineDistanceMeters(chat.Location!, location) / 1000.0;
            var text = string.Format(translation.Settings_Location_shift_warning,
                oldAddress,
                newAddress,
                distanceKm.ToString("0.#"));

            // The buttons carry bare CONFIRM_LOCATION and CANCEL_LOCATION with no chat id; the
            // handlers get the chat back from the dialog keyed by this prompt.
            var keyboard = new InlineKeyboardMarkup(
                [
                    [
                        new InlineKeyboardButton(translation.Settings_Location_shift_confirm) { CallbackData = CONFIRM_LOCATION },
                        new InlineKeyboardButton(translation.Settings_Location_shift_cancel) { CallbackData = CANCEL_LOCATION }
                    ]
                ]);

            var prompt = await _botClient.SendMessage(message.Chat.Id, text,
                ParseMode.Html,
                replyMarkup: keyboard,
                cancellationToken: cancellationToken);

            // Stash pending coordinates inside the dialog so the callback button can complete
            model.PendingLatitude = location.Coordinate.Y;
            // Y is latitude and X is longitude, matching the Geocoding.CreatePoint(longitude,
            // latitude) call on confirmation.
            model.PendingLongitude = location.Coordinate.X;
            model.InitiatorId = admin.TelegramUserId!.Value;
            // Saved under the admin's Telegram id and the confirmation prompt's id, the key
            // ConfirmChatLocationAsync and CancelChatLocationAsync read from the pressed message.
            await _dialog.UpdateAsync(new TelegramIds(admin.TelegramUserId!.Value, prompt.Id), prompt.Id, model, admin.Id);
        }

        /// <summary>
        /// Loads the pending coordinates from the dialog of the pressed prompt. A missing pending
        /// point, or a press by anyone other than the initiator, gets a silent answer and changes
        /// nothing.
        /// </summary>
        public async Task ConfirmChatLocationAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var message = callbackQuery.Message!;
            var ttIds = message.GetTelegramIds();
            var command = await _dialog.LoadCommandAsync(ttIds, admin.Id);
            var model = (LocationCommandData?)command;
            if (model?.PendingLatitude is null || model.PendingLongitude is null || callbackQuery.From.Id != model.InitiatorId)
            {
                AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, cancellationToken: cancellationToken));
                return;
            }

            var chat = await GetSettingsAsync(admin, model.ChatId);
            if (chat is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            // The prompt is deleted before the commit, but the message object is still used for
            // the reply chat and the dialog key.
            AddDeferred(_botClient.TryRemoveMessage(_logger, message, cancellationToken));

            var location = Geocoding.CreatePoint(model.PendingLongitude, model.PendingLatitude);
            await CommitChatLocationAsync(message, admin, model, chat, location, translation, cancellationToken);
        }

        /// <summary>
        /// Deletes the prompt, answers with a cancelled notice and closes the dialog if one was
        /// found, then shows the settings card again. With no dialog, model?.ChatId is null,
        /// GetSettingsAsync returns null and nothing more is sent.
        /// </summary>
        public async Task CancelChatLocationAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var message = callbackQuery.Message!;
            var ttIds = message.GetTelegramIds();
            var command = await _dialog.LoadCommandAsync(ttIds, admin.Id);
            var model = (LocationCommandData?)command;
            AddDeferred(_botClient.TryRemoveMessage(_logger, message, cancellationToken));
            AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, translation.Settings_Location_shift_cancelled, cancellationToken: cancellationToken));

            if (model is not null)
                await _dialog.CompleteAsync(message.GetTelegramIds(), message.Id, model, admin.Id);

            var chat = await GetSettingsAsync(admin, model?.ChatId);
            if (chat is not null)
                await ShowChatSettingsInternalAsync(admin, chat, translation, cancellationToken);
        }

        /// <summary>
        /// Great-circle distance in meters from degree coordinates, with Y as latitude and X as
        /// longitude. Example: points one degree of latitude apart give dLat 0.017453 rad and h
        /// about 7.615e-5. Then 2 × 6371000 × atan2(0.0087265, 0.99996) ≈ 111195 m, well above the
        /// 20000 m threshold.
        /// </summary>
        private static double HaversineDistanceMeters(Point a, Point b)
        {
            const double earthRadiusMeters = 6371000.0;
            var lat1 = a.Coordinate.Y * Math.PI / 180.0;
            var lat2 = b.Coordinate.Y * Math.PI / 180.0;
            var dLat = (b.Coordinate.Y - a.Coordinate.Y) * Math.PI / 180.0;
            var dLon = (b.Coordinate.X - a.Coordinate.X) * Math.PI / 180.0;

            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * earthRadiusMeters * Math.Atan2(Math.Sqrt(h), Math.Sqrt(1 - h));
        }

        /// <summary>
        /// Asks the admin in private for a link to a message in the topic the bot should post to;
        /// the reply is handled by UpdateChatTopicAsync.
        /// </summary>
        public async Task AskChatTopicLinkAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            // Answers the callback silently, then sends the private prompt.
            var chatId = ParseChatId(callbackQuery, ASK_TOPIC_LINK);
            AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id, cancellationToken: cancellationToken));
            await AskChatTopicLinkAsync(admin, chatId, cancellationToken);
        }

        /// <summary>
        /// Also used to send the prompt again when a reply has no usable link.
        /// </summary>
        private async Task AskChatTopicLinkAsync(PlayerModel admin, int chatId, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var chat = await GetSettingsAsync(admin, chatId);
            if (chat is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            // The private-chat prompt id becomes the dialog key for the reply.
            var text = string.Format(translation.Settings_Topic_ask_message, System.Net.WebUtility.HtmlEncode(chat.Name)) + translation.Dialog_cancel_advice;
            // ForceReplyMarkup has the client open a reply to the prompt, and the prompt's ids key
            // the dialog.
            var prompt = await _botClient.SendMessage(admin.TelegramUserId!, text, ParseMode.Html,
                replyMarkup: new ForceReplyMarkup(), cancellationToken: cancellationToken);
            var model = new TopicCommandData { ChatId = chat.Id, Command = ASK_TOPIC_LINK, DialogRespondId = prompt.Id, InitiatorId = admin.TelegramUserId!.Value };
            await _dialog.UpdateAsync(prompt.GetTelegramIds(), prompt.Id, model, admin.Id);
        }

        /// <summary>
        /// Takes the topic from a message link such as https://t.me/c/1234567890/55/321 (topic 55)
        /// and makes it the chat's default topic. A reply with no usable link, or with a link into
        /// another chat, gets the prompt again.
        /// </summary>
        public async Task UpdateChatTopicAsync(Message message, PlayerModel admin, TopicCommandData model, CancellationToken cancellationToken)
        {
            if (!model.IsFull())
                throw new ArgumentException("Unexpected TopicCommandData.", nameof(model));

            var translation = Translation();
            var chat = await GetSettingsAsync(admin, model.ChatId);
            if (chat is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            // Missing text becomes an empty string, which fails the match.
            var link = TopicLink.Match(message.Text ?? string.Empty);
            // && binds tighter than ||, so this re-prompts when nothing matched, or when a
            // private-form link names another chat. The private form's digits are compared with a
            // -100 prefix; e.g. chat group 1234567890 must equal TelegramChatId -1001234567890.
            // Public links have no chat group and skip this check.
            if (!link.Success || link.Groups["chat"].Success && $"-100{link.Groups["chat"].Value}" != chat.TelegramChatId.ToString())
            {
                await AskChatTopicLinkAsync(admin, chat.Id, cancellationToken);
                return;
            }

            // The topic group holds only digits and goes to int.Parse. The service returns the
            // updated chat, which the card below uses.
            chat = await _chatService.UpdateChatDefaultTopicAsync(chat.Id, int.Parse(link.Groups["topic"].Value), cancellationToken);
            var reply = await _botClient.SendMessage(message.Chat.Id, translation.Settings_Topic_was_set, cancellationToken: cancellationToken);
            await _dialog.CompleteAsync(message.ReplyToMessage is null ? message.GetTelegramIds() : message.ReplyToMessage.GetTelegramIds(), reply.Id, model, admin.Id);
            await ShowChatSettingsInternalAsync(admin, chat, translation, cancellationToken);
        }

        /// <summary>
        /// Clears the chat's default topic, so the bot posts to the general topic until one is
        /// chosen again.
        /// </summary>
        public async Task ResetChatTopicAsync(CallbackQuery callbackQuery, PlayerModel admin, CancellationToken cancellationToken)
        {
            // Clears the topic by passing null, then edits the callback message into the updated
            // card.
            var translation = Translation();
            var chat = await GetSettingsAsync(admin, ParseChatId(callbackQuery, RESET_TOPIC));
            if (chat is null)
            {
                await _botClient.SafeRespondPersonalMessage(_logger, _database, admin.TelegramUserId!.Value, translation.Settings_not_allowed_for_chat, cancellationToken);
                return;
            }

            chat = await _chatService.UpdateChatDefaultTopicAsync(chat.Id, null, cancellationToken);
            await ShowChatSettingsInternalAsync(callbackQuery, chat, translation, cancellationToken);
        }

        /// <summary>
        /// Start-command handler that shows a chat's location to a player. It does not go through
        /// GetSettingsAsync; the chat is looked up by its internal id, and a missing chat throws
        /// ChatNotFoundException.
        /// </summary>
        public async Task ShowChatLocationAsync(Message message, PlayerModel player, StartCommandData model, CancellationToken cancellationToken)
        {
            // Both ids must be present; ThrowIfNull raises ArgumentNullException otherwise.
            ArgumentNullException.ThrowIfNull(player.TelegramUserId, nameof(player.TelegramUserId));
            ArgumentNullException.ThrowIfNull(model.ChatId, nameof(model.ChatId));

            AddDeferred(_botClient.TryRemoveMessage(_logger, message, cancellationToken));
            var chat = await _chatService.GetChatInfoAsync(telegramChatId: null, model.ChatId)
                ?? throw new ChatNotFoundException(model.ChatId.Value);
            var translation = Translation();
            if (chat.Location is null)
            {
                await _botClient.SendMessage(player.TelegramUserId, translation.Settings_Location_Show_message + string.Format(translation.Settings_Location_Show_no_location, System.Net.WebUtility.HtmlEncode(chat.Name)),
                    ParseMode.Html,
                    cancellationToken: cancellationToken);
                return;
            }

            // The header text goes first, then the native location message.
            await _botClient.SendMessage(player.TelegramUserId, translation.Settings_Location_Show_message + string.Format(translation.Settings_Location_Show_location, System.Net.WebUtility.HtmlEncode(chat.Name)),
                    ParseMode.Html,
                    cancellationToken: cancellationToken);
            // Latitude is Y and longitude is X.
            await _botClient.SendLocation(player.TelegramUserId, chat.Location.Coordinate.Y, chat.Location.Coordinate.X,
                horizontalAccuracy: 1500,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Makes three checks: the bot is an administrator, it can delete messages, and it can
        /// manage tags or pin messages. Example: an administrator with delete rights but neither
        /// tag nor pin rights gets passed, passed and failed icons, with allGranted false.
        /// </summary>
        private static string BuildPermissionsText(ChatMemberAdministrator? permissions, TranslationBase translation, out bool allGranted)
        {
            var isAdmin = permissions != null;
            var canDeleteMessages = permissions != null && permissions.CanDeleteMessages;
            // CanManageTags is compared with true because it is nullable; null counts as not
            // granted.
            var hasManagePermission = permissions != null && (permissions.CanManageTags == true || permissions.CanPinMessages);
            allGranted = isAdmin && canDeleteMessages && hasManagePermission;
            if (allGranted)
                return translation.Settings_permisions_ok;

            return string.Format(translation.Settings_permisions_incomplete,
                ValidationIcon(isAdmin, translation),
                ValidationIcon(canDeleteMessages, translation),
                ValidationIcon(hasManagePermission, translation));
        }

        private static string ValidationIcon(bool passed, TranslationBase translation)
        {
            return passed ? translation.IconSettingsPassed : translation.IconSettingsFailed;
        }

        /// <summary>
        /// Callback prefixes. Each Get...Link helper writes one followed by an underscore and the
        /// chat id, and the matching handler passes the same constant to ParseChatId or
        /// ParseChatIdAny. CONFIRM_LOCATION and CANCEL_LOCATION are used as the whole callback
        /// data.
        /// </summary>
        public const string SELECT_CHAT = "SelectChat";
        public const string SHOW_CHAT_LIST = "ShowChatList";
        public const string SHOW_INACCESSIBLE_CHATS = "ShowInaccessibleChats";
        public const string RECHECK_INACCESSIBLE = "RecheckChat";
        public const string FORGET_CHAT = "ForgetChat";
        public const string ASK_LOCATION = "AskLocation";
        public const string CONFIRM_LOCATION = "ConfirmLocation";
        public const string CANCEL_LOCATION = "CancelLocation";
        public const string ASK_TOPIC_LINK = "AskTopicLink";
        public const string RESET_TOPIC = "ResetTopic";

        /// <summary>
        /// In this group, ADD_CHAT_ADMIN, REMOVE_CHAT_ADMIN, SELECT_CHAT_LANGUAGE,
        /// EDIT_TOP_INTERVAL and EDIT_TOP_LIMIT carry a second parameter after the chat id.
        /// </summary>
        public const string EDIT_CHAT_ADMINS = "EditChatAdmins";
        public const string ADD_CHAT_ADMIN = "AddChatAdmin";
        public const string REMOVE_CHAT_ADMIN = "RemoveChatAdmin";
        public const string SWITCH_JOIN_MESSAGES = "SwitchJoinMessages";
        public const string SHOW_CHAT_LANGUAGE = "ShowChatLanguage";
        public const string SELECT_CHAT_LANGUAGE = "SelectChatLanguage";
        public const string SHOW_TOP_SETTINGS = "ShowTopSettings";
        public const string EDIT_TOP_INTERVAL = "EditTopInterval";
        public const string EDIT_TOP_LIMIT = "EditTopLimit";

        /// <summary>
        /// Set once in the constructor. _database and _botSettings, used throughout, come from the
        /// base class, which receives the same logger.
        /// </summary>
        ILogger<ChatSettingsAction> _logger;
        ITelegramBotClient _botClient;
        IPlayerService _playerService;
        IChatService _chatService;
        IGeocoding _geocoding;
        Dialog _dialog;
        /// <summary>
        /// Top-limit choices offered by GenerateTopSettingsKeyboard, in button order.
        /// </summary>
        readonly int[] _preselectedTopLimits;

        public ChatSettingsAction(ILogger<ChatSettingsAction> logger, IDbService database, BotSettings botSettings,
            ITelegramBotClient botClient, IPlayerService playerService, IChatService chatService,
            IGeocoding geocoding, Dialog dialog)
            : base(logger, database, botSettings)
        {
            _logger = logger;
            _botClient = botClient;
            _playerService = playerService;
            _chatService = chatService;
            _geocoding = geocoding;
            _dialog = dialog;
            // Two buttons to a row; 20 is the default size of a chat's top.
            _preselectedTopLimits = [10, 20, 30, 50];
        }

        /// <summary>
        /// Threshold past which a chat-location edit triggers an explicit shift-confirmation prompt
        /// instead of being applied silently.
        /// </summary>
        private const int LocationShiftWarningThresholdMeters = 20000;

        /// <summary>
        /// A message link in a forum topic: t.me/c/{chat}/{topic}[/{message}] for private chats,
        /// t.me/{username}/{topic}/{message} for public ones.
        /// </summary>
        private static readonly Regex TopicLink = new(@"t\.me/(?:c/(?<chat>\d+)/(?<topic>\d+)|\w+/(?<topic>\d+)/\d+)");

        /// <summary>
        /// Examples: chat Id 42 gives SelectChat_42, and GetRemoveAdminLink with player 7 gives
        /// RemoveChatAdmin_42_7. The Bot API caps callback data at 64 bytes, and these
        /// prefix-plus-integer forms stay short.
        /// </summary>
        private static string GetChatSettingsLink(ChatModel chat) => $"{SELECT_CHAT}_{chat.Id}";
        private static string GetEditAdminsLink(ChatModel chat) => $"{EDIT_CHAT_ADMINS}_{chat.Id}";
        private static string GetAskLocationLink(ChatModel chat) => $"{ASK_LOCATION}_{chat.Id}";
        private static string GetShowChatListLink(ChatModel chat) => $"{SHOW_CHAT_LIST}_{chat.Id}";
        /// <summary>
        /// No chat id: the section lists every flagged chat of the pressing admin.
        /// </summary>
        private static string GetShowInaccessibleLink() => $"{SHOW_INACCESSIBLE_CHATS}";
        private static string GetRecheckLink(ChatModel chat) => $"{RECHECK_INACCESSIBLE}_{chat.Id}";
        private static string GetForgetChatLink(ChatModel chat) => $"{FORGET_CHAT}_{chat.Id}";
        private static string GetRemoveAdminLink(ChatModel chat, PlayerModel member) => $"{REMOVE_CHAT_ADMIN}_{chat.Id}_{member.Id}";
        private static string GetAddAdminLink(ChatModel chat, PlayerModel member) => $"{ADD_CHAT_ADMIN}_{chat.Id}_{member.Id}";
        private static string GetLanguagesLink(ChatModel chat) => $"{SHOW_CHAT_LANGUAGE}_{chat.Id}";
        private static string GetSelectLanguagesLink(ChatModel chat, LanguageCode key) => $"{SELECT_CHAT_LANGUAGE}_{chat.Id}_{key}";
        private static string GetTopSettingsLink(ChatModel chat) => $"{SHOW_TOP_SETTINGS}_{chat.Id}";
        /// <summary>
        /// The interval is written as its enum name, which ParseChatIdAny reads back as a
        /// TopInterval.
        /// </summary>
        private static string GetEditTopIntervalLink(ChatModel chat, string interval) => $"{EDIT_TOP_INTERVAL}_{chat.Id}_{interval}";
        private static string GetEditTopLimitLink(ChatModel chat, int limit) => $"{EDIT_TOP_LIMIT}_{chat.Id}_{limit}";
        private static string GetJoinMessagesSwitchLink(ChatModel chat) => $"{SWITCH_JOIN_MESSAGES}_{chat.Id}";

        /// <summary>Parse only the leading chat id (most callbacks carry no trailing params).</summary>
        private static int ParseChatId(CallbackQuery callbackQuery, string prefix)
        {
            // A failed parse throws ArgumentException with the raw data, so a malformed callback
            // ends the handler before any lookup.
            if (!Helper.TryParseCallbackLink(callbackQuery.Data!, prefix, out int chatId))
                throw new ArgumentException($"Unable to parse callback data: {callbackQuery.Data}", nameof(callbackQuery));
            return chatId;
        }

        /// <summary>Parse "{chatId}_{typedParam}" (enum or int).</summary>
        private static void ParseChatIdAny<TResult>(CallbackQuery callbackQuery, string prefix, out int chatId, out TResult languageCode) where TResult : struct
        {
            // TResult is a struct such as int, TopInterval or LanguageCode; a failed parse throws
            // just as in ParseChatId.
            if (!Helper.TryParseCallbackLink<TResult>(callbackQuery.Data!, prefix, out chatId, out languageCode))
                throw new ArgumentException($"Unable to parse callback data: {callbackQuery.Data}", nameof(callbackQuery));
        }
        #endregion

    }
}
