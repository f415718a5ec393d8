/*
 * Locates a Telegram message as a chat id plus optional topic and message ids, which are either
 * passed in or copied from a game's chat and stored ids. A set EphemeralMessageId marks the
 * location as ephemeral, and ReceiverUserId rides along for display.
 */
using ALDENO.DataProviders.Models;

namespace ALDENO.Types;

public struct TelegramIds
{
    public TelegramIds(long chatId, int? messageId = null, int? topicId = null)
    {
        ChatId = chatId;
        TopicId = topicId;
        MessageId = messageId;
    }

    public TelegramIds(GameModel game)
    {
        // A game without a Chat throws ArgumentNullException before any id is assigned.
        ArgumentNullException.ThrowIfNull(game.Chat);

        ChatId = game.Chat.TelegramChatId;
        TopicId = game.TelegramTopicId;
        MessageId = game.TelegramMessageId;
    }

    public long ChatId { readonly get; set; }
    public int? TopicId { readonly get; set; }
    public int? MessageId { readonly get; set; }

    public long? ReceiverUserId { readonly get; set; }
    public int? EphemeralMessageId { readonly get; set; }
    public readonly bool IsEphemeral => EphemeralMessageId.HasValue;

    public override readonly string ToString()
    {
        // Missing parts print as "-", so chat 5 with message 7 and no topic gives "5:-:7".
        var baseStr = $"{ChatId}:{(TopicId.HasValue ? TopicId.ToString() : "-")}:{(MessageId.HasValue ? MessageId.ToString() : "-")}";
        return IsEphemeral ? $"{baseStr} (eph {EphemeralMessageId} -> {ReceiverUserId})" : baseStr;
    }
}
