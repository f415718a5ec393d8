/*
 * Turns a stored chat into TelegramIds from its chat id and default topic id; a null chat gives
 * null.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Extensions;

public static class ChatModelExtensions
{
    public static TelegramIds? GetTelegramIds(this ChatModel? chat)
    {
        return chat == null ? null : new TelegramIds(chat.TelegramChatId, null, chat.DefaultTopicId);
    }
}
