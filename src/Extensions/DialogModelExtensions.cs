/*
 * Finds dialogs by the Telegram chat, topic and message coordinates carried in TelegramIds.
 */
using Microsoft.EntityFrameworkCore;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Extensions;

public static class DialogModelExtensions
{
    public static async Task<DialogModel?> FirstOrDefaultAsync(this IQueryable<DialogModel> dialogs, TelegramIds confirmationIds)
    {
        // Ephemeral ids match on chat, topic, receiving user and ephemeral message id instead of
        // the regular message id.
        if (confirmationIds.IsEphemeral)
        {
            return await dialogs.FirstOrDefaultAsync(d => d.TelegramChatId == confirmationIds.ChatId && d.TelegramTopicId == confirmationIds.TopicId && d.ReceiverUserId == confirmationIds.ReceiverUserId && d.EphemeralMessageId == confirmationIds.EphemeralMessageId);
        }

        // A non-ephemeral lookup without a MessageId has nothing to match, so it returns null
        // without querying.
        if (confirmationIds.MessageId is null)
        {
            return null;
        }

        // Requires EphemeralMessageId to be null so that a regular message never resolves to an
        // ephemeral dialog.
        return await dialogs.FirstOrDefaultAsync(d => d.TelegramChatId == confirmationIds.ChatId && d.TelegramTopicId == confirmationIds.TopicId && d.EphemeralMessageId == null && d.TelegramMessageId == confirmationIds.MessageId);
    }
    
    /// <summary>
    /// Filter only, with no ephemeral check; matches on chat, topic and message id.
    /// </summary>
    public static IQueryable<DialogModel> With(this IQueryable<DialogModel> dialogs, TelegramIds confirmationIds)
    {
        return dialogs.Where(d => d.TelegramChatId == confirmationIds.ChatId && d.TelegramTopicId == confirmationIds.TopicId && d.TelegramMessageId == confirmationIds.MessageId);
    }
}
