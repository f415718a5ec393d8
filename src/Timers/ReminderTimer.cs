/*
 * Sends reminders to players who have not yet confirmed a submitted game, by Telegram private
 * message and by push notification, and records the reminder attempt count reached by each game.
 * Each hourly run asks the repository for unconfirmed games once per reminder step that fits
 * inside the confirmation timeout. For each game it derives the attempt number from the submit
 * time. Expired games only get their attempt count written; the rest get reminders first.
 * SendReminder picks a Telegram route for each unconfirmed side and then sends a push, while the
 * two message builders prefer replying in an existing private thread over linking to the chat
 * post.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Telegram.Bot;
using ALDENO.Configuration;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.PushNotifications;
using ALDENO.Timers.Core;
using ALDENO.Types;
using ALDENO.Core;

namespace ALDENO.Timers
{
    public class ReminderTimer : TimersBase
    {
        public ReminderTimer(IServiceScopeFactory serviceScopeFactory, ILogger<ReminderTimer> logger) : base(serviceScopeFactory, logger)
        {
        }
        
        /// <summary>
        /// Every one hour
        /// </summary>
        public override int? IntervalInMinutes => 60;

        internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
        {
            var logger = serviceProvider.GetRequiredService<ILogger<ReminderTimer>>();
            var database = serviceProvider.GetRequiredService<IDbService>();
            var gameRepository = serviceProvider.GetRequiredService<IGameRepository>();
            var botClient = serviceProvider.GetRequiredService<ITelegramBotClient>();
            var pushService = serviceProvider.GetRequiredService<IFcmNotificationService>();
            var botSettings = serviceProvider.GetRequiredService<BotSettings>();
            var botName = botSettings.Name;

            // Steps run while interval × i stays below the timeout, so with a 6 h interval and a
            // 24 h timeout the passes are i = 1, 2, 3 (6, 12 and 18 h), and i = 4 stops because 24
            // < 24 is false.
            for (int i = 1; botSettings.Configuration.ConfirmReminderInterval * (double)i < botSettings.Configuration.ConfirmTimeout; i++)
            {
                // Each pass hands the repository the i-th threshold and i as the attempt number;
                // which games match is decided by the repository query.
                var unconfirmedGames = await gameRepository.GetAllUnconfirmedGamesAsync(botSettings.Configuration.ConfirmReminderInterval * (double)i, (short)i);
                foreach (var game in unconfirmedGames)
                {
                    // Derived from the current time rather than from i, so a game's recorded
                    // attempt reflects how much time has elapsed.
                    var attemptCount = CalculateAttemptCount(game.SubmitDate, botSettings);

                    // Past the timeout no message goes out; only the attempt count, capped by
                    // CalculateAttemptCount, is stored.
                    if (DateTime.UtcNow - game.SubmitDate > botSettings.Configuration.ConfirmTimeout)
                    {
                        logger.LogInformation($"Expired game detected: {game}");
                        await database.UpdateReminderAttemptsAsync(game.Id, attemptCount);
                    }
                    else
                    {
                        // The cast truncates toward zero, so 10.8 hours left is reported as 10.
                        var remainingHours = (int)(game.SubmitDate + botSettings.Configuration.ConfirmTimeout - DateTime.UtcNow).TotalHours;

                        // With a 6 h interval and a 24 h timeout, attempt 4 (18–24 h after
                        // submission) gives 24 ≥ 24 and is the last reminder, while attempt 3
                        // gives 18 and is not.
                        var isLastReminder = botSettings.Configuration.ConfirmReminderInterval * attemptCount >= botSettings.Configuration.ConfirmTimeout;

                        // Send reminder to unconfirmed sides
                        if (!game.IsConfirmed1)
                            await SendReminder(logger, database, botClient, pushService, game, game.PlayerHand1, game.PlayerHand2, remainingHours, botName, isLastReminder, cancellationToken);
                        // Both sides are checked independently, so a game with neither side
                        // confirmed sends two reminders.
                        if (!game.IsConfirmed2)
                            await SendReminder(logger, database, botClient, pushService, game, game.PlayerHand2, game.PlayerHand1, remainingHours, botName, isLastReminder, cancellationToken);

                        // On the last reminder also notify the confirmed player about the unconfirmed opponent
                        if (isLastReminder && game.IsConfirmed1 != game.IsConfirmed2)
                        {
                            // Exactly one side is confirmed here; unconfirmed is the side still
                            // owing a confirmation and opponent is the confirmed side.
                            var unconfirmed = game.IsConfirmed1 ? game.PlayerHand2 : game.PlayerHand1;
                            var opponent = game.IsConfirmed1 ? game.PlayerHand1 : game.PlayerHand2;
                            // If the unconfirmed player cannot be messaged privately, SendReminder
                            // has already routed the notice to the opponent, so this guard keeps
                            // the opponent from getting it twice; the opponent's HasValue check
                            // also covers the non-null assertion inside SendReminderToOpponent.
                            if (unconfirmed.IsPMAllowed && unconfirmed.TelegramUserId.HasValue && opponent.IsPMAllowed && opponent.TelegramUserId.HasValue)
                                await SendReminderToOpponent(logger, database, botClient, game, opponent, remainingHours, botName, isLastReminder, cancellationToken);
                        }

                        // The sends above are awaited; one that fails ends the run before this
                        // write, and the timer reports the error.
                        await database.UpdateReminderAttemptsAsync(game.Id, attemptCount);
                    }

                }
            }
        }

        /// <summary>
        /// Returns a 1-based attempt number: elapsed time divided by the interval, plus one,
        /// truncated by the short cast.
        /// </summary>
        internal static short CalculateAttemptCount(DateTime submitDate, BotSettings botSettings)
        {
            if (DateTime.UtcNow - submitDate > botSettings.Configuration.ConfirmTimeout)
                return (short)(botSettings.Configuration.ConfirmTimeout / botSettings.Configuration.ConfirmReminderInterval + 1);

            // Example: 13 h elapsed with a 6 h interval gives 2.17 + 1 = 3.17, which truncates to
            // 3.
            return (short)(((DateTime.UtcNow - submitDate) / botSettings.Configuration.ConfirmReminderInterval) + 1);
        }

        /// <summary>
        /// The push is sent whichever Telegram route was taken, including none.
        /// </summary>
        private static async Task SendReminder(ILogger<ReminderTimer> logger, IDbService database, ITelegramBotClient botClient, IFcmNotificationService pushService, GameModel game, HandModel hand, HandModel opponent, int hours, string botName, bool isLastReminder, CancellationToken cancellationToken)
        {
            // Callers must pass hand as the side to remind and opponent as the other side; the
            // TelegramUserId checks here are what make the non-null assertions in the send methods
            // hold.
            if (hand.IsPMAllowed && hand.TelegramUserId.HasValue)
            {
                await SendReminderToPlayer(logger, database, botClient, game, hand, hours, isLastReminder, cancellationToken);
            }
            else if (opponent.IsPMAllowed && opponent.TelegramUserId.HasValue)
            {
                await SendReminderToOpponent(logger, database, botClient, game, opponent, hours, botName, isLastReminder, cancellationToken);
            }
            else
            {
                logger.LogWarning("Reminder: unable to send Telegram reminder for game {game} to {Player}.", game, hand.Player);
            }

            // The culture is resolved with null as the second argument, unlike the Telegram paths,
            // which pass the configured language code.
            var translation = Helper.GetTranslation(CultureInfoHelper.GetCultureInfo(hand, null));
            var title = translation.Push_Reminder_Title;
            var body = string.Format(translation.Push_Reminder_Body, FormatRemainingHours(hours, translation));
            if (isLastReminder)
                body = $"{translation.Reminder_last_warning}\n\n{body}";

            await pushService.SendConfirmReminderAsync(hand.Player, game, title, body, cancellationToken);
        }
        /// <summary>
        /// opponent is the hand that receives the message; player is set to the other hand, and
        /// that player's history link is placed in the text.
        /// </summary>
        private static async Task SendReminderToOpponent(ILogger<ReminderTimer> logger, IDbService database, ITelegramBotClient botClient, GameModel game, HandModel opponent, int hours, string botName, bool isLastReminder, CancellationToken cancellationToken)
        {
            var translation = Helper.GetTranslation(CultureInfoHelper.GetCultureInfo(opponent, AldenoConfiguration.LanguageCode));
            var hoursFormatted = FormatRemainingHours(hours, translation);

            string text;
            int? replyToMessageId;
            var player = opponent == game.PlayerHand1 ? game.PlayerHand2 : game.PlayerHand1;
            // Tries a reply in the private thread first, then falls back to a link to the game's
            // chat post.
            if (player.Id == game.PlayerHand1.Id && game.Player1MessageId != null ||
                player.Id == game.PlayerHand2.Id && game.Player2MessageId != null)
            {
                text = string.Format(translation.Reminder_opponent_PM_based, player.ToHistoryLink(botName, null, true), hoursFormatted);
                replyToMessageId = opponent == game.PlayerHand1 ? game.Player1MessageId : game.Player2MessageId;
            }
            else if (game.Chat != null && game.TelegramMessageId != null)
            {
                var postLink = Helper.CreatePostLink(new TelegramIds(game.Chat.TelegramChatId, game.TelegramMessageId, game.TelegramTopicId));
                text = string.Format(translation.Reminder_opponent, player.ToHistoryLink(botName, null, true), postLink, hoursFormatted);
                replyToMessageId = null;
            }
            else
            {
                // With neither a stored private message id nor a chat post there is nothing to
                // reference, so no Telegram message is sent.
                logger.LogWarning("No telegram message, no chat message in game {game} for {player}", game, player);
                return;
            }

            // The warning is prepended after the route is chosen, so it appears above either form
            // of the text.
            if (isLastReminder)
                text = $"{translation.Reminder_last_warning}\n\n{text}";

            await botClient.SafeRespondPersonalMessage(logger, database, opponent.TelegramUserId!.Value,
                text, cancellationToken, null, replyToMessageId);
        }

        private static async Task SendReminderToPlayer(ILogger<ReminderTimer> logger, IDbService database,
            ITelegramBotClient botClient, GameModel game, HandModel player, int hours, bool isLastReminder, CancellationToken cancellationToken)
        {
            // Uses the same route order as SendReminderToOpponent, but the text addresses the
            // unconfirmed player and carries no history link.
            var translation = Helper.GetTranslation(CultureInfoHelper.GetCultureInfo(player, AldenoConfiguration.LanguageCode));
            var hoursFormatted = FormatRemainingHours(hours, translation);

            string text;
            int? replyToMessageId;
            if (player.Id == game.PlayerHand1.Id && game.Player1MessageId != null ||
                player.Id == game.PlayerHand2.Id && game.Player2MessageId != null)
            {
                text = string.Format(translation.Reminder_direct_PM_based, hoursFormatted);
                replyToMessageId = player == game.PlayerHand1 ? game.Player1MessageId : game.Player2MessageId;
            }
            else if (game.Chat != null && game.TelegramMessageId != null)
            {
                var postLink = Helper.CreatePostLink(new TelegramIds(game.Chat.TelegramChatId, game.TelegramMessageId, game.TelegramTopicId));
                text = string.Format(translation.Reminder_direct, postLink, hoursFormatted);
                replyToMessageId = null;
            }
            else
            {
                logger.LogWarning("No telegram message, no chat message in game {game} for {player}", game, player);
                return;
            }

            if (isLastReminder)
                text = $"{translation.Reminder_last_warning}\n\n{text}";

            await botClient.SafeRespondPersonalMessage(logger, database, player.TelegramUserId!.Value,
                text, cancellationToken, null, replyToMessageId);
        }

        /// <summary>
        /// Produces the number followed by one of three translated forms of "hour", which
        /// NumDeclension picks from the count, e.g. "5 " plus the form chosen for 5.
        /// </summary>
        private static string FormatRemainingHours(int hours, Translations.TranslationBase translation)
            => $"{hours} {Helper.NumDeclension(hours, translation.hour_nominative, translation.hour_plural, translation.hour_genitive)}";
    }
}
