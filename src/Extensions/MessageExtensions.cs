/*
 * Turns Telegram message fields into the chat ids, reply target and command name the bot works
 * with. Ephemeral messages are handled apart: GetTelegramIds swaps the regular message id for the
 * ephemeral one, and a reply to an ephemeral message counts as no reply.
 * GetReplyOrCurrentMessageId builds on GetReplyToMessage and falls back to the message's own id.
 */
using ALDENO.Types;

namespace ALDENO.Extensions;

public static class MessageExtensions {
    public static TelegramIds GetTelegramIds(this Message message, bool noMessageId = false) {
        var ids = new TelegramIds(message.Chat.Id, noMessageId ? null : message.Id, message.GetTopicId());
        // For ephemeral messages the regular id is cleared even when noMessageId is false, and the
        // receiving user is recorded alongside.
        if (message.EphemeralMessageId is not null) {
            ids.MessageId = null;
            ids.EphemeralMessageId = message.EphemeralMessageId;
            ids.ReceiverUserId = message.ReceiverUser?.Id;
        }
        return ids;
    }

    public static int? GetTopicId(this Message message)
        => message.IsTopicMessage ? message.MessageThreadId : null;

    public static int GetReplyOrCurrentMessageId(this Message message) {
        var replyMessage = message.GetReplyToMessage();
        return replyMessage?.MessageId ?? message.Id;
    }

    /// <summary>
    /// A reply target with Id 0, or one carrying an ephemeral id, is treated as ephemeral.
    /// </summary>
    public static bool IsReplyToEphemeral(this Message message) 
        => message.ReplyToMessage is { Id: 0 } or { EphemeralMessageId: not null };

    public static Message? GetReplyToMessage(this Message message) {
        if (message.IsReplyToEphemeral())
            return null;
        if (message.IsTopicMessage) {
            // in topics, telegram will always set reply_to_message,
            // but it will usually be the topic start message.
            return message.ReplyToMessage?.MessageId == message.GetTopicId() ? null : message.ReplyToMessage;
        }
        return message.ReplyToMessage; // works in groups, and normal "reply" where the user clicks on a message
    }

    public static string? GetCommandName(this Message message, string? expectedCommand = null, string? botName = null) {
        if (message.Entities?.Length == 0 || message.Entities?.First().Type != Telegram.Bot.Types.Enums.MessageEntityType.BotCommand)
            return null;
        // Cuts the command text to the first entity's length and lowercases it; for example,
        // "/Start@MyBot go" with length 12 gives "/start@mybot".
        var fullCommand = (message.Text?.TrimStart() ?? string.Empty).Substring(0, message.Entities[0].Length).ToLower();
        var parts = fullCommand.Split('@');
        // A command addressed to a different bot yields null, while a command with no "@" part is
        // accepted by any bot.
        if (botName is not null && parts.Length > 1 && !botName.Equals(parts[1], StringComparison.CurrentCultureIgnoreCase))
            return null;
        var command = parts[0];
        return command[0] == '/' && (expectedCommand is null || expectedCommand.Equals(command, StringComparison.InvariantCultureIgnoreCase)) ? command : null;
    }

    /// <summary>
    /// Only the first entity is checked, and it must begin within the first three characters of the
    /// text.
    /// </summary>
    public static bool IsCommand(this Message message)
        => message.Entities is not null && message.Entities.Length != 0
            && message.Entities[0].Type == Telegram.Bot.Types.Enums.MessageEntityType.BotCommand
            && message.Entities[0].Offset < 3;
}
