/*
 * Wraps the Telegram Bot API calls the bot uses so that sending, editing, answering callbacks and
 * deleting messages share one set of defaults and error handling. The Safe methods catch
 * exceptions, log them with the chat or user and, for edits and callback answers, the calling
 * member, file and line, then return null or nothing instead of throwing.
 * SafeRespondPersonalMessage and SafeRespondInChat also record delivery state through IDbService
 * or IChatService. The RespondInChat overloads send HTML with link previews disabled, and all but
 * the keyboard variant narrow down to the (chatId, topicId, messageId) overload, which adds the
 * reply and force-reply options. The Divided methods split long text with Helper.SplitLongMessage
 * and send the parts one after another, and the TryRemoveMessage overloads funnel into one delete
 * that reports success as a bool.
 */
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;
using Telegram.Bot;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Helpers;
using ALDENO.Types;

namespace ALDENO.Extensions;

public static class BotClientExtensions
{
    /// <summary>
    /// Sends an HTML direct message to the user id, optionally as a reply, and returns null when
    /// sending fails. Only AggregateException and ApiRequestException are caught here; any other
    /// exception reaches the caller.
    /// </summary>
    public static async Task<Message?> SafeRespondPersonalMessage(this ITelegramBotClient botClient, ILogger logger, IDbService database, long tUserId, string text, CancellationToken cancellationToken, ReplyMarkup? replyMarkup = null, int? replyToMessageId = null)
    {
        try
        {
            // replyParameters is built only when a reply target is given, and
            // AllowSendingWithoutReply lets the message go out even if that target has been
            // deleted.
            return await botClient.SendMessage(tUserId, text, parseMode: ParseMode.Html, replyParameters: replyToMessageId == null ? null : new ReplyParameters
            {
                MessageId = replyToMessageId.Value,
                AllowSendingWithoutReply = true,
            }, replyMarkup: replyMarkup, linkPreviewOptions: LinkPreviewOptions.Disabled, cancellationToken: cancellationToken);
        }
        catch (AggregateException aggregateException)
        {
            // Each inner exception is logged separately so every failure cause appears, not just
            // the wrapper's message.
            foreach (var ex in aggregateException.InnerExceptions)
            {
                logger.LogWarning("Unable to send personal message to {userId}: {ex}", tUserId, ex.Message);
            }
        }
        catch(ApiRequestException ex)
        {
            logger.LogWarning("Unable to send personal message to {userId}: {errorCode}: {ex}", tUserId, ex.ErrorCode, ex.Message);
            // A 400 or 403 from the API is taken to mean the user cannot receive private messages,
            // so the stored PM-allowed flag is cleared; other error codes are only logged. For
            // example, a 403 after the user blocks the bot turns the flag off.
            if (ex.ErrorCode is 400 or 403)
            {
                await database.UpdatePMAllowedStatusAsync(tUserId, false);
            }
        }

        // Reached only after a caught failure; callers detect a failed send by the null result.
        return null;
    }

    /// <summary>
    /// Edits the text and markup of an existing message and returns the edited message, or null on
    /// any exception. The caller-info parameters come before cancellationToken, so callers leave
    /// them to the attributes and pass the token by name.
    /// </summary>
    public static async Task<Message?> SafeEditMessageText(this ITelegramBotClient botClient, ILogger logger, ChatId chatId, int messageId, string text, ParseMode parseMode = ParseMode.None, IEnumerable<MessageEntity>? entities = null, LinkPreviewOptions? linkPreviewOptions = null, InlineKeyboardMarkup? replyMarkup = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, CancellationToken cancellationToken = default)
    {
        try
        {
            return await botClient.EditMessageText(chatId, messageId, text, parseMode, replyMarkup, linkPreviewOptions, entities, cancellationToken: cancellationToken);
        }
        catch(Exception editError)
        {
            // Logs the chat, the message and the caller's member, file and line filled in by the
            // caller-info attributes, then swallows the error.
            logger.LogWarning("Exception on edit {chatId}:{messageId} at {memberName} in {@sourceFilePath}:line {lineNumber}:\n{message}", chatId, messageId, memberName, sourceFilePath, sourceLineNumber, editError.Message);
            return null;
        }
    }

    /// <summary>
    /// Answers a callback query with optional toast or alert text. Any exception, including
    /// cancellation, is logged with the caller's location and is never rethrown.
    /// </summary>
    public static async Task SafeAnswerCallbackQuery(this ITelegramBotClient botClient, ILogger logger, string callbackQueryId, string? text = null, bool showAlert = false, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, CancellationToken cancellationToken = default)
    {
        try
        {
            await botClient.AnswerCallbackQuery(callbackQueryId, text, showAlert: showAlert, cancellationToken: cancellationToken);
        }
        catch (Exception error)
        {
            logger.LogWarning("Unable to answer callback query {callbackQueryId} at {memberName} in {sourceFilePath}:line {lineNumber}:\n{message}", callbackQueryId, memberName, sourceFilePath, sourceLineNumber, error.Message);
        }
    }

    /// <summary>
    /// True only for error code 400 whose message contains either phrase anywhere, ignoring case.
    /// For example, a 400 reading "Bad Request: chat not found" qualifies, while a 403 never does.
    /// </summary>
    internal static bool IsChatNotFound(this ApiRequestException ex)
    {
        return ex.ErrorCode == 400 && (ex.Message.Contains("chat not found", StringComparison.OrdinalIgnoreCase) 
                                      || ex.Message.Contains("group chat was upgraded", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Replies to the given message in its chat and topic without throwing, and keeps the optional
    /// chatService's inaccessible flag in step with the outcome. A successful send clears the flag,
    /// a chat-not-found error sets it, and any other failure leaves it unchanged. Returns null on
    /// every failure.
    /// </summary>
    public static async Task<Message?> SafeRespondInChat(this ITelegramBotClient botClient,
                                                         ILogger logger,
                                                         Message message,
                                                         string text,
                                                         string? forceReplyTemplate = null,
                                                         IChatService? chatService = null,
                                                         [CallerMemberName] string memberName = "",
                                                         CancellationToken cancellationToken = default)
    {
        try
        {
            var sent = await botClient.RespondInChat(message, text, forceReplyTemplate, cancellationToken);
            // The flag is cleared only after the send succeeded, so a chat that was marked
            // inaccessible is unmarked as soon as a message gets through.
            if (chatService is not null)
            {
                await chatService.SetChatInaccessibleAsync(message.Chat.Id, false);
            }
            return sent;
        }
        catch (Exception? exception)
        {
            // The whole exception goes to the logger here, while the other Safe methods log only
            // its message.
            logger.LogWarning(exception, "Failed to respond in chat {ChatId} (called from {Caller})", message.Chat.Id, memberName);
            if (chatService is not null
                && exception is ApiRequestException ex
                && ex.IsChatNotFound())
            {
                await chatService.SetChatInaccessibleAsync(message.Chat.Id, true);
            }

            return null;
        }
    }

    /// <summary>
    /// Replies to the message in the same chat, in the topic given by message.GetTopicId().
    /// </summary>
    public static async Task<Message> RespondInChat(this ITelegramBotClient botClient, Message message, string text, string? forceReplyTemplate = null, CancellationToken cancellationToken = default)
    {
        return await botClient.RespondInChat(message.Chat.Id, message.GetTopicId(), message.Id, text, forceReplyTemplate, cancellationToken);
    }
    
    /// <summary>
    /// Sends using the chat, topic and message ids stored in a TelegramIds; a null MessageId sends
    /// without a reply.
    /// </summary>
    public static async Task<Message> RespondInChat(this ITelegramBotClient botClient, TelegramIds confirmationIds, string text, string? forceReplyTemplate = null, CancellationToken cancellationToken = default)
    {
        return await botClient.RespondInChat(confirmationIds.ChatId, confirmationIds.TopicId, confirmationIds.MessageId, text, forceReplyTemplate, cancellationToken);
    }

    /// <summary>
    /// Builds the send for every RespondInChat overload except the keyboard one: HTML, no link
    /// previews, a reply only when messageId is set, and, when forceReplyTemplate is given, a
    /// selective ForceReply showing that text as the input placeholder plus a silent notification.
    /// For example, messageId 42 with a template sends a silent reply to message 42 that prompts
    /// its sender to answer.
    /// </summary>
    public static async Task<Message> RespondInChat(this ITelegramBotClient botClient, long chatId, int? topicId, int? messageId, string text, string? forceReplyTemplate = null, CancellationToken cancellationToken = default)
    {
        return await botClient.SendMessage(chatId,
                                    text,
                                    parseMode: ParseMode.Html,
                                    messageThreadId: topicId,
                                    linkPreviewOptions: LinkPreviewOptions.Disabled,
                                    disableNotification: forceReplyTemplate != null,
                                    replyParameters: messageId == null ? null : new ReplyParameters
                                    {
                                        MessageId = messageId.Value,
                                        AllowSendingWithoutReply = true,
                                    },
                                    replyMarkup: forceReplyTemplate == null ? null : new ForceReplyMarkup
                                    {
                                        InputFieldPlaceholder = forceReplyTemplate,
                                        Selective = true,
                                    },
                                    cancellationToken: cancellationToken);
    }
    
    /// <summary>
    /// Keyboard variant: always replies to the message, attaches the given markup, and never sends
    /// silently, unlike the template overloads.
    /// </summary>
    public static async Task<Message> RespondInChat(this ITelegramBotClient botClient, Message message, string text, ReplyMarkup keyboard, CancellationToken cancellationToken = default)
    {
        return await botClient.SendMessage(message.Chat.Id,
                                    text,
                                    parseMode: ParseMode.Html,
                                    messageThreadId: message.GetTopicId(),
                                    linkPreviewOptions: LinkPreviewOptions.Disabled,
                                    replyParameters: new ReplyParameters
                                    {
                                        MessageId = message.Id,
                                        AllowSendingWithoutReply = true,
                                    },
                                    replyMarkup: keyboard,
                                    cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Posts into a chat topic without replying to any message.
    /// </summary>
    public static async Task<Message> RespondInChat(this ITelegramBotClient botClient, long chatId, int? topicId, string text, string? forceReplyTemplate = null, CancellationToken cancellationToken = default)
    {
        return await botClient.RespondInChat(chatId, topicId, null, text, forceReplyTemplate, cancellationToken);
    }

    /// <summary>
    /// Sends each part from Helper.SplitLongMessage in order as a standalone message in the topic,
    /// and each part carries the force-reply template if one is given. An exception on one part
    /// stops the remaining parts from being sent.
    /// </summary>
    public static async Task RespondInChatDivided(this ITelegramBotClient botClient, long chatId, int? topicId, string responseText, string? forceReplyTemplate = null, CancellationToken cancellationToken = default)
    {
        var messageParts = Helper.SplitLongMessage(responseText);
        foreach (String messagePart in messageParts)
        {
            await botClient.RespondInChat(chatId, topicId, null, messagePart, forceReplyTemplate, cancellationToken);
        }
    }
    

    /// <summary>
    /// General splitting sender that passes every SendMessage option through unchanged, so each
    /// part gets the same parse mode, entities, reply target and markup. Parts are awaited one by
    /// one and so are sent in sequence.
    /// </summary>
    public static async Task SendTextMessageDivided(
        this ITelegramBotClient botClient,
        ChatId chatId,
        string responseText,
        int? messageThreadId = null,
        ParseMode parseMode = ParseMode.None,
        IEnumerable<MessageEntity>? entities = null,
        LinkPreviewOptions? linkPreviewOptions = null,
        bool protectContent = false,
        int? replyToMessageId = null,
        bool allowSendingWithoutReply = false,
        ReplyMarkup? replyMarkup = null,
        CancellationToken cancellationToken = default)
    {
        var messageParts = Helper.SplitLongMessage(responseText);
        foreach (String messagePart in messageParts)
        {
            await botClient.SendMessage(
                                  chatId,
                                  messagePart,
                                  messageThreadId: messageThreadId,
                                  parseMode: parseMode,
                                  entities: entities,
                                  linkPreviewOptions: linkPreviewOptions,
                                  protectContent: protectContent,
                                  replyParameters: replyToMessageId == null ? null : new ReplyParameters
                                  {
                                      MessageId = replyToMessageId.Value,
                                      AllowSendingWithoutReply = allowSendingWithoutReply,
                                  },
                                  replyMarkup: replyMarkup,
                                  cancellationToken: cancellationToken);
        }
    }
    
    /// <summary>
    /// Deletes the given message, returning false instead of throwing when the API refuses.
    /// </summary>
    public static async Task<bool> TryRemoveMessage(this ITelegramBotClient botClient, ILogger logger, Message message, CancellationToken cancellationToken)
    {
        return await botClient.TryRemoveMessage(logger, message.Chat.Id, message.Id, cancellationToken);
    }
    
    public static async Task<bool> TryRemoveMessage(this ITelegramBotClient botClient, ILogger logger, TelegramIds confirmationIds, CancellationToken cancellationToken)
    {
        // A null MessageId throws ArgumentNullException before any API call, whereas the
        // RespondInChat overload treats a null MessageId as no reply.
        ArgumentNullException.ThrowIfNull(confirmationIds.MessageId, nameof(confirmationIds.MessageId));
        return await botClient.TryRemoveMessage(logger, confirmationIds.ChatId, confirmationIds.MessageId.Value, cancellationToken);
    }

    /// <summary>
    /// Returns true once DeleteMessage completes. An ApiRequestException is logged as an error and
    /// yields false, while any other exception propagates.
    /// </summary>
    public static async Task<bool> TryRemoveMessage(this ITelegramBotClient botClient, ILogger logger, long chatId, int messageId, CancellationToken cancellationToken)
    {
        try
        {
            await botClient.DeleteMessage(chatId, messageId, cancellationToken);
            return true;
        }
        catch (ApiRequestException error)
        {
            logger.LogError("Not enough permissions to remove message {messageId} from chat {chatId}: {message}", messageId, chatId, error.Message);
        }

        return false;
    }
}
