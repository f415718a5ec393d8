/*
 * Cleans up expired dialogs. It fetches them from the dialog repository, then handles each one in
 * sequence: it deletes the dialog's messages through the ephemeral messenger, logs the removal,
 * and marks the dialog complete. All services come from the provider passed in by the base class.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Services.Abstractions;
using ALDENO.Timers.Core;
using ALDENO.Types;

namespace ALDENO.Timers;

public sealed class DialogsTimer(
    IServiceScopeFactory serviceScopeFactory,
    ILogger<DialogsTimer> logger
) : TimersBase(serviceScopeFactory, logger)
{
    internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
    {
        var logger = serviceProvider.GetRequiredService<ILogger<DialogsTimer>>();
        var dialogRepository = serviceProvider.GetRequiredService<IDialogRepository>();
        var messenger = serviceProvider.GetRequiredService<IEphemeralMessenger>();

        var expiredDialogs = await dialogRepository.GetExpiredDialogsAsync();
        foreach (var expiredDialog in expiredDialogs)
        {
            // Bundles the ids once, so the log line and the completion call identify the dialog
            // the same way.
            var telegramIds = new TelegramIds(
                expiredDialog.TelegramChatId,
                expiredDialog.TelegramMessageId,
                expiredDialog.TelegramTopicId)
            {
                ReceiverUserId = expiredDialog.ReceiverUserId,
                EphemeralMessageId = expiredDialog.EphemeralMessageId
            };

            // A missing receiver user id is sent as 0. If the delete throws, the dialog is not
            // completed and later dialogs are not reached.
            await messenger.DeleteAsync(telegramIds.ChatId, expiredDialog.TelegramMessageId, expiredDialog.ReceiverUserId ?? 0, expiredDialog.EphemeralMessageId, cancellationToken);

            logger.LogInformation($"Removing old dialog {telegramIds} for player id {expiredDialog.PlayerId}.");
            await dialogRepository.CompleteDialogAsync(telegramIds, expiredDialog.PlayerId);
        }
    }
}
