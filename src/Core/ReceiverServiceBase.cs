/*
 * Starts Telegram long polling: it reads the bot's own user for logging, then runs the library
 * receive loop with the injected handler until the token is cancelled.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Polling;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;

namespace ALDENO.Core;

public abstract class ReceiverServiceBase<TUpdateHandler>(
    ITelegramBotClient botClient,
    TUpdateHandler updateHandler,
    ILogger<ReceiverServiceBase<TUpdateHandler>> logger)
    : IReceiverService where TUpdateHandler : IUpdateHandler
{
    public async Task ReceiveAsync(CancellationToken cancellationToken)
    {
        var receiverOptions = new ReceiverOptions
        {
            AllowedUpdates = [],
            DropPendingUpdates = true
        };
        
        // This network call throws if the API cannot be reached, and the exception goes to the
        // caller's loop.
        User me = await botClient.GetMe(cancellationToken);
        logger.LogInformation("Start receiving updates for {BotUsername}", me.Username ?? "My Awesome Bot");

        // Start receiving updates
        
        await botClient.ReceiveAsync(updateHandler, receiverOptions, cancellationToken);
    }
}
