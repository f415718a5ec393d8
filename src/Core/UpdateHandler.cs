using System.Net;
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Polling;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using ALDENO.Actions;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Configuration;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Services.Abstractions;

namespace ALDENO.Core;

/// <summary>
/// Handles each update received by polling in its own service scope: finds the player, builds the
/// command for the message, button press or inline query and runs it. A failed update is reported to
/// the admin; only critical errors reach the receiver, which then starts a new session.
/// </summary>
public class UpdateHandler(
    IServiceScopeFactory serviceScopeFactory,
    BotSettings botSettings,
    IErrorReporting errorReporting,
    ILogger<UpdateHandler> logger) : IUpdateHandler
{
    public async Task HandleUpdateAsync(ITelegramBotClient botClient, Update update, CancellationToken cancellationToken)
    {
        // Actions finish their deferred sends when the scope is disposed, so the scope ends with the
        // update.
        await using AsyncServiceScope scope = serviceScopeFactory.CreateAsyncScope();
        IServiceProvider serviceProvider = scope.ServiceProvider;
        ICommandBuilder commandBuilder = serviceProvider.GetRequiredService<ICommandBuilder>();
        IDbService database = serviceProvider.GetRequiredService<IDbService>();

        PlayerModel? player = null;
        AbstractCommand? command = null;
        try
        {
            switch (update)
            {
                case { Message: { From: not null } message }:
                    player = await message.From.GetOrCreatePlayerAsync(database, message.Chat.Id, cancellationToken);
                    command = await commandBuilder.CreateCommandAsync(message, player, botSettings);
                    if (command == null)
                    {
                        // Nothing answers a plain message in a group; in private the player is
                        // pointed at /help.
                        if (message.Chat.Type == ChatType.Private && message.Text != null)
                        {
                            await botClient.RespondInChat(message, player.GetTranslation().Help_unknown_message_in_PM, cancellationToken: cancellationToken);
                        }
                        break;
                    }

                    await command.ExecuteAsync(cancellationToken);
                    if (command.LogChatLastMessage && message.Chat.Type is ChatType.Group or ChatType.Supergroup)
                    {
                        await serviceProvider.GetRequiredService<IChatService>()
                            .UpdateChatLastMessageAsync(message.GetTelegramIds(), player.Id);
                    }
                    break;
                case { CallbackQuery: { Data: not null } callbackQuery }:
                    player = await callbackQuery.From.GetOrCreatePlayerAsync(database, callbackQuery.Message?.Chat.Id, cancellationToken);
                    // Unknown buttons give no command and are left unanswered.
                    command = commandBuilder.CreateCommand(callbackQuery, player, botSettings);
                    if (command != null)
                    {
                        await command.ExecuteAsync(cancellationToken);
                    }
                    break;
                case { MyChatMember: { OldChatMember.Status: ChatMemberStatus.Left or ChatMemberStatus.Kicked, NewChatMember.Status: ChatMemberStatus.Member or ChatMemberStatus.Administrator } myChatMember }:
                    // The bot was added to a chat: it is linked, welcomed and reported to the super admin.
                    await serviceProvider.GetRequiredService<ChatSettingsAction>().OnBotAddedViaMyChatMemberAsync(myChatMember, cancellationToken);
                    break;
                case { InlineQuery: { } inlineQuery }:
                    command = commandBuilder.CreateCommand(inlineQuery, botSettings);
                    await command.ExecuteAsync(cancellationToken);
                    break;
                default:
                    return;
            }

            if (player != null)
            {
                // Checked against AvatarUpdateInterval inside, so most updates return at once.
                await serviceProvider.GetRequiredService<IUnclassifiedAction>().UpdateAvatarImageAsync(player, cancellationToken);
            }
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Update {UpdateId} ({UpdateType}) failed", update.Id, update.Type);
            await errorReporting.ReportErrorToAdminAsync(
                $"Unhandled exception in {nameof(HandleUpdateAsync)} ({update.Type}): <b>{WebUtility.HtmlEncode(exception.Message)}</b>",
                exception, false);

            if (update.CallbackQuery is { } callbackQuery)
            {
                var translation = player?.GetTranslation() ?? Helper.GetTranslation(callbackQuery.From.GetCultureInfo(AldenoConfiguration.LanguageCode));
                string? failureAnswer = command == null ? null : await command.GetFailureAnswerAsync(cancellationToken);
                await botClient.SafeAnswerCallbackQuery(logger, callbackQuery.Id, failureAnswer ?? translation.Command_failed_retry, cancellationToken: cancellationToken);
            }

            // A broken connection or database needs a new session; the receiver passes this to
            // HandleErrorAsync.
            if (CriticalErrorDetector.IsCriticalError(exception, false))
            {
                throw;
            }
        }
    }

    public Task HandleErrorAsync(ITelegramBotClient botClient, Exception exception, HandleErrorSource source, CancellationToken cancellationToken)
    {
        logger.LogError(exception, "Telegram receiver error ({Source})", source);

        // Rethrown, a critical error ends ReceiveAsync and the polling service opens a new scope;
        // other errors are only logged and polling goes on.
        if (CriticalErrorDetector.IsCriticalError(exception, source != HandleErrorSource.HandleUpdateError))
        {
            ExceptionDispatchInfo.Throw(exception);
        }

        return Task.CompletedTask;
    }
}
