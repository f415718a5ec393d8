/*
 * Builds localized help texts and sends them in answer to help commands. Most handlers take the
 * current translation, append an extra hint when the chat is private, and call SendEphemeralHelp
 * or SendEphemeralPhotoHelp. Those helpers first call RemoveTriggerIfAllowed, which may ask to
 * delete the command message. They then pass the ephemeral send to AddDeferred from the base class
 * instead of awaiting it. Usage and WelcomeAsync send ordinary visible messages instead, and the
 * three About*Async methods await the ephemeral send themselves. SearchSwitchMessage sends a
 * button that reopens inline search with a prepared query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using Microsoft.Extensions.Logging;
using ALDENO.Commands.Models;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;

namespace ALDENO.Actions
{
    public class HelpAction: ActionsBase
    {
        /// <summary>
        /// Kept here as well as being passed to the base constructor, because
        /// RemoveTriggerIfAllowed hands it to TryRemoveMessage.
        /// </summary>
        private readonly ILogger<HelpAction> _logger;
        /// <summary>
        /// Used for plain visible messages and for deleting the triggering command; ephemeral
        /// replies go through _ephemeral instead.
        /// </summary>
        private readonly ITelegramBotClient _botClient;
        private readonly IEphemeralMessenger _ephemeral;

        /// <summary>
        /// The logger, database and settings go to ActionsBase, which supplies Translation,
        /// RatingName, IsRemoveCommandAllowed, AddDeferred and _botSettings.
        /// </summary>
        public HelpAction(ILogger<HelpAction> logger, IDbService database, BotSettings botSettings,
            ITelegramBotClient botClient, IEphemeralMessenger ephemeral)
            : base(logger, database, botSettings)
        {
            _logger = logger;
            _botClient = botClient;
            _ephemeral = ephemeral;
        }

        /// <summary>
        /// Generate text for start command answer.
        /// </summary>
        internal virtual string GenerateWelcomeText(TranslationBase translation)
        {
            // Help_start is a format string whose first placeholder receives the bot's full name
            // in the given language.
            var result = string.Format(translation.Help_start, _botSettings.BotFullName(translation));

            // The two hints follow the greeting, each after a blank line, in this fixed order.
            result += $"\n\n{translation.Help_more_info}";
            result += $"\n\n{translation.Help_change_language}";

            return result;
        }

        /// <summary>
        /// Generate text for command how to use bot (how to create game)
        /// </summary>
        internal virtual string GenerateUsageText(ChatType type)
        {
            // In a private chat the extra line is Help_more_info; in any other chat type it is
            // Help_more_in_private.
            var result = Translation().Help_create_game;
            if(type == ChatType.Private)
                result += "\n\n" + Translation().Help_more_info;
            else
                result += "\n\n" + Translation().Help_more_in_private;
            return result;
        }

        public void Commands(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var text = translation.Help_commands_contents + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        public void Faq(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            // The FAQ text is a format string filled with RatingName from the base class, so the
            // rating's display name is not hard-coded in translations.
            var text = string.Format(translation.Help_FAQ_contents, RatingName) + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        public void Usage(Message message, CancellationToken cancellationToken)
        {
            var usageText = GenerateUsageText(message.Chat.Type);

            // Unlike the other help handlers, this reply is visible to everyone and the triggering
            // command is never removed.
            AddDeferred(_botClient.SendMessage(message.Chat.Id, usageText, 
                messageThreadId: message.GetTopicId(), parseMode: ParseMode.Html, linkPreviewOptions: LinkPreviewOptions.Disabled,
                cancellationToken: cancellationToken));
        }

        public void New(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var text = translation.Help_New + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        public void WhoIs(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var text = translation.Help_Whois + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        public void Top(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var text = translation.Help_Top + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        public void Revert(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var text = translation.Help_Revert + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        public void NoPmRegistrations(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var answerText = translation.Help_no_PM_registration + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, answerText, cancellationToken);
        }

        public void Permissions(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var text = translation.Help_permissions + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        public void PermissionsScreen(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            // The embedded image's name comes from the translation, so each language can show its
            // own screenshot; the bytes are wrapped in a MemoryStream and uploaded with a fixed
            // file name.
            var inputStream = new InputFileStream(new MemoryStream(Helper.GetEmbeddedImage(translation.Help_permissions_screen)), "Permissions.png");
            var caption = translation.Help_permissions_screen_caption + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralPhotoHelp(message, inputStream, caption, cancellationToken);
        }

        public void CustomTitlesScreen(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            // Same pattern as PermissionsScreen: the translation picks the embedded image and the
            // caption carries the private-chat hint.
            var inputStream = new InputFileStream(new MemoryStream(Helper.GetEmbeddedImage(translation.Help_CustomTitles_screen)), "CustomTitles.png");
            var caption = translation.Help_CustomTitles_screen_caption + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralPhotoHelp(message, inputStream, caption, cancellationToken);
        }

        /// <summary>
        /// Returns Help_additional only for private chats and an empty string everywhere else.
        /// Callers can therefore concatenate it without checking the chat type.
        /// </summary>
        private static string GenerateAdditionalHelpIfPM(Message message, TranslationBase translation)
        {
            return message.Chat.Type == ChatType.Private ? translation.Help_additional : "";
        }

        private void SendEphemeralHelp(Message message, string text, CancellationToken cancellationToken)
        {
            // The deletion request is made before the reply is handed over. Both steps go to
            // AddDeferred, so neither blocks this method.
            RemoveTriggerIfAllowed(message, cancellationToken);
            AddDeferred(_ephemeral.SendAsync(message, text, EphemeralFallback.VisibleWithNotice, cancellationToken));
        }

        /// <summary>
        /// Photo variant of SendEphemeralHelp with the same removal step and fallback choice.
        /// </summary>
        private void SendEphemeralPhotoHelp(Message message, InputFile photo, string caption, CancellationToken cancellationToken)
        {
            RemoveTriggerIfAllowed(message, cancellationToken);
            AddDeferred(_ephemeral.SendPhotoAsync(message, photo, caption, EphemeralFallback.VisibleWithNotice, cancellationToken));
        }

        private void RemoveTriggerIfAllowed(Message message, CancellationToken cancellationToken)
        {
            // Both conditions must hold: the base class must allow removal, and the chat must not
            // be private. For example, the same command sent in a group with removal allowed is
            // deleted, but in the private chat it stays.
            if (IsRemoveCommandAllowed() && message.Chat.Type != ChatType.Private)
                AddDeferred(_botClient.TryRemoveMessage(_logger, message, cancellationToken));
        }

        public void BugWithCommandDisplaying(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var text = translation.Help_bug_don_t_show_commands_list + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        public void WhyWinDecreasesRating(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var text = translation.Help_win_decreases_rating + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        public void AboutElo(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            // Formatted with RatingName in the same way as Faq.
            var text = string.Format(translation.Help_about_Elo, RatingName) + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        public void Import(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var text = translation.Help_Import + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        public void Skills(Message message, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var text = translation.Help_skills + GenerateAdditionalHelpIfPM(message, translation);

            SendEphemeralHelp(message, text, cancellationToken);
        }

        /// <summary>
        /// Unlike the void handlers, these take the translation from the caller and await the send.
        /// The trigger removal is still only passed to AddDeferred, so the returned task does not
        /// cover it.
        /// </summary>
        public async Task AboutQualifyingAsync(Message message, TranslationBase translation, CancellationToken cancellationToken)
        {
            RemoveTriggerIfAllowed(message, cancellationToken);
            var text = translation.Help_about_qualifying + GenerateAdditionalHelpIfPM(message, translation);
            await _ephemeral.SendAsync(message, text, EphemeralFallback.VisibleWithNotice, cancellationToken);
        }

        public async Task AboutIdealGameAsync(Message message, TranslationBase translation, CancellationToken cancellationToken)
        {
            // Same flow as AboutQualifyingAsync, with the ideal-game text.
            RemoveTriggerIfAllowed(message, cancellationToken);
            var text = translation.Help_about_ideal_game + GenerateAdditionalHelpIfPM(message, translation);
            await _ephemeral.SendAsync(message, text, EphemeralFallback.VisibleWithNotice, cancellationToken);
        }

        public async Task AboutRankingAsync(Message message, TranslationBase translation, CancellationToken cancellationToken)
        {
            // Same flow as AboutQualifyingAsync, with the ranking text.
            RemoveTriggerIfAllowed(message, cancellationToken);
            var text = translation.Help_about_ranking + GenerateAdditionalHelpIfPM(message, translation);
            await _ephemeral.SendAsync(message, text, EphemeralFallback.VisibleWithNotice, cancellationToken);
        }

        public async Task WelcomeAsync(Message message, StartCommandData command, CancellationToken cancellationToken)
        {
            var translation = Translation();
            var welcomeText = GenerateWelcomeText(translation);
            // The welcome is sent to the same chat and topic as the start command, with link
            // previews disabled.
            await _botClient.SendMessage(message.Chat.Id, welcomeText, messageThreadId: message.GetTopicId(), 
                parseMode: ParseMode.Html, linkPreviewOptions: LinkPreviewOptions.Disabled, cancellationToken: cancellationToken);

            // The extra recommendation is sent only for a plain start (StartType.Default). Start
            // commands with another type get only the welcome text. This second message does not
            // set linkPreviewOptions.
            if (command.Type == StartCommandData.StartType.Default)
                await _botClient.SendMessage(message.Chat.Id, translation.Settings_RTTF_link_recommendation,
                    messageThreadId: message.GetTopicId(), parseMode: ParseMode.Html, cancellationToken: cancellationToken);
        }

        public async Task SearchSwitchMessage(PlayerModel player, StartCommandData command, CancellationToken cancellationToken)
        {
            var translation = Translation();
            // The button carries the search string from the start command, so pressing it resumes
            // the same query.
            var buttons = GenerateSearchSwitchButtons(translation, command.SearchString);
            // Search_explanation is filled with the button's own label, so the text can tell the
            // user which button to press.
            var message = string.Format(translation.Search_explanation, translation.Search_Button_Continue_search);
            // The target chat is the player's Telegram user id, which addresses the player's
            // private chat with the bot.
            ChatId chatId = player.TelegramUserId.HasValue ? (ChatId)player.TelegramUserId.Value : null;

            await _botClient.SendMessage(chatId, message, parseMode: ParseMode.Html, 
                replyMarkup: buttons, cancellationToken: cancellationToken);
        }

        private static InlineKeyboardMarkup GenerateSearchSwitchButtons(TranslationBase translation, string searchString)
        {
            // One row holding one button.
            var keyboard = new List<InlineKeyboardButton[]>
            {
                new InlineKeyboardButton[]
                {
                    new InlineKeyboardButton(translation.Search_Button_Continue_search)
                    {
                        // When pressed, Telegram puts the bot's username and this search string
                        // into the input field of the current chat. The user continues the inline
                        // search there.
                        SwitchInlineQueryCurrentChat = searchString
                    }
                }
            };

            return new InlineKeyboardMarkup(keyboard);
        }
    }
}
