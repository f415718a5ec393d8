/*
 * Sends, edits and deletes bot messages so that in groups and supergroups, with the feature
 * enabled and the bot an administrator, they go out as ephemeral messages shown to one receiver,
 * and otherwise as ordinary messages. SendAsync and SendPhotoAsync follow one path: check the chat
 * type and the setting, look up admin status through the cached admin list, and try the ephemeral
 * send. On a 400 BOT_NOT_ADMIN rejection they reset the permissions cache and fall through to the
 * caller's fallback. The fallback either drops the message or sends it ordinarily with a localized
 * notice, shown at most once per six hours per bot type and chat through the in-memory cache.
 * EditAsync and DeleteAsync choose the ephemeral or ordinary API by whether an ephemeral id is
 * given, so callers should pass back the ids returned in EphemeralResult.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Cache;
using ALDENO.Configuration;
using ALDENO.Core;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Services.Abstractions;

namespace ALDENO.Services;

/// <summary>
/// Telegram-реализация эфемерных сообщений. Эфемерная отправка возможна только в групповых чатах
/// (supergroup / group); в ЛС всегда отправляется обычное сообщение.
/// Решение «эфемерно ли отправлять» принимает IsBotAdminAsync(): если бот не админ — отправляется обычное
/// сообщение с пометкой (не чаще раза в 6 ч на чат) о том, как включить эфемерные ответы,
/// либо ничего не отправляется, если так указано в fallback.
/// Если бот БЫЛ админом, но Telegram всё равно отказал с 400 BOT_NOT_ADMIN (право снято прямо
/// сейчас), перед фоллбэком дополнительно сбрасывается кэш прав — следующее событие в этом же чате
/// пойдёт по «не-админ» ветке, не ожидая истечения TTL.
/// </summary>
public class EphemeralMessenger : IEphemeralMessenger
{
    private readonly ILogger<EphemeralMessenger> _logger;
    private readonly ITelegramBotClient _botClient;
    private readonly ICacheProvider _cache;
    private readonly IMemoryCache _memoryCache;
    private readonly BotSettings _botSettings;

    /// <summary>
    /// Prefix of the in-memory throttle key; ShouldShowNotice appends the bot type and chat id, so
    /// each bot and chat is throttled separately.
    /// </summary>
    private const string NoticeThrottleKeyPrefix = "EphemeralNoticeShown";

    public EphemeralMessenger(
        ILogger<EphemeralMessenger> _logger,
        ITelegramBotClient _botClient,
        ICacheProvider _cache,
        IMemoryCache _memoryCache,
        BotSettings _botSettings)
    {
        this._logger = _logger;
        this._botClient = _botClient;
        this._cache = _cache;
        this._memoryCache = _memoryCache;
        this._botSettings = _botSettings;
    }

    /// <inheritdoc/>
    public async Task<EphemeralResult> SendAsync(
        Message sourceMessage,
        string text,
        EphemeralFallback fallback,
        CancellationToken cancellationToken,
        long? receiverUserId = null,
        ReplyMarkup? replyMarkup = null,
        string? callbackQueryId = null)
    {
        var chatId = sourceMessage.Chat.Id;
        var topicId = sourceMessage.GetTopicId();
        // When receiverUserId is null the source message must have a sender, because From is
        // dereferenced here and a null sender would throw.
        var receiver = receiverUserId ?? sourceMessage.From!.Id;
        // The sender's culture is used when there is a sender and the helper resolves one;
        // otherwise the configured default language code supplies it.
        var culture = (sourceMessage.From != null ? CultureInfoHelper.GetCultureInfo(sourceMessage.From) : null)
                      ?? CultureInfoHelper.GetCultureInfo(AldenoConfiguration.LanguageCode);

        // Messenger сам решает «эфемерно ли отправлять» (IsBotAdminAsync) — здесь только группы,
        // в ЛС эфемерные сообщения бессмысленны (вызов из общих обработчиков может прийти как ЛС)
        var isGroupChat = sourceMessage.Chat.Type == ChatType.Group || sourceMessage.Chat.Type == ChatType.Supergroup;
        // The && chain short-circuits, so the admin list is fetched only for enabled group chats
        // and private chats never trigger the lookup.
        var isAdmin = _botSettings.Configuration.EphemeralEnabled && isGroupChat && await IsBotAdminAsync(chatId, cancellationToken);
        // With the feature off or in a private chat the text is sent plainly with no notice, and
        // the fallback is ignored, so SilentDrop never drops a message on this branch.
        if (!_botSettings.Configuration.EphemeralEnabled || !isGroupChat)
        {
            return await SendOrdinaryAsync(chatId, topicId, text, replyMarkup, notice: false, culture, cancellationToken);
        }

        if (isAdmin)
        {
            try
            {
                var message = await _botClient.SendMessage(
                    chatId,
                    text,
                    ParseMode.Html,
                    messageThreadId: topicId,
                    replyMarkup: replyMarkup,
                    ephemeralMessageParameters: new EphemeralMessageParameters { ReceiverUserId = receiver, CallbackQueryId = callbackQueryId },
                    cancellationToken: cancellationToken);

                // The EphemeralMessageId and receiver returned here are what EditAsync and
                // DeleteAsync need later to reach the same ephemeral message.
                return new EphemeralResult
                {
                    IsEphemeral = true,
                    Message = message,
                    EphemeralMessageId = message.EphemeralMessageId,
                    ReceiverUserId = receiver
                };
            }
            catch (ApiRequestException ex) when (IsBotNotAdmin(ex))
            {
                _logger.LogWarning(
                    "Ephemeral send rejected with BOT_NOT_ADMIN in chat {ChatId}; resetting permissions cache and falling back.",
                    chatId);
                // Clearing the cached permissions makes the next admin check refetch the list.
                // Execution then continues to the fallback below, while any other
                // ApiRequestException propagates to the caller.
                await _cache.ResetPermissionsCacheAsync(_botSettings.Type, chatId);
            }
        }

        // SilentDrop is honoured both for a non-admin bot and for a rejected ephemeral send, so the
        // caller must check IsEphemeral or the NotSent result.
        if (fallback == EphemeralFallback.SilentDrop)
        {
            return EphemeralResult.NotSent;
        }

        // notice: true routes through ShouldShowNotice, so the hint is appended only if this chat
        // has not received it within the throttle window.
        return await SendOrdinaryAsync(chatId, topicId, text, replyMarkup, notice: true, culture, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<EphemeralResult> SendPhotoAsync(
        Message sourceMessage,
        InputFile photo,
        string caption,
        EphemeralFallback fallback,
        CancellationToken cancellationToken,
        long? receiverUserId = null)
    {
        var chatId = sourceMessage.Chat.Id;
        var topicId = sourceMessage.GetTopicId();
        // The photo path mirrors SendAsync but takes no reply markup or callback query id, and its
        // ordinary fallback sets no link preview options.
        var receiver = receiverUserId ?? sourceMessage.From!.Id;
        var culture = (sourceMessage.From != null ? CultureInfoHelper.GetCultureInfo(sourceMessage.From) : null)
                      ?? CultureInfoHelper.GetCultureInfo(AldenoConfiguration.LanguageCode);

        var isGroupChat = sourceMessage.Chat.Type == ChatType.Group || sourceMessage.Chat.Type == ChatType.Supergroup;
        var isAdmin = _botSettings.Configuration.EphemeralEnabled && isGroupChat && await IsBotAdminAsync(chatId, cancellationToken);
        if (!_botSettings.Configuration.EphemeralEnabled || !isGroupChat)
        {
            return await SendOrdinaryPhotoAsync(chatId, topicId, photo, caption, notice: false, culture, cancellationToken);
        }

        if (isAdmin)
        {
            try
            {
                // Only the receiver is set in the ephemeral parameters here, so a photo cannot
                // answer a callback query the way SendAsync can.
                var message = await _botClient.SendPhoto(
                    chatId,
                    photo,
                    caption,
                    ParseMode.Html,
                    messageThreadId: topicId,
                    ephemeralMessageParameters: new EphemeralMessageParameters { ReceiverUserId = receiver },
                    cancellationToken: cancellationToken);

                return new EphemeralResult
                {
                    IsEphemeral = true,
                    Message = message,
                    EphemeralMessageId = message.EphemeralMessageId,
                    ReceiverUserId = receiver
                };
            }
            catch (ApiRequestException ex) when (IsBotNotAdmin(ex))
            {
                _logger.LogWarning(
                    "Ephemeral photo send rejected with BOT_NOT_ADMIN in chat {ChatId}; resetting permissions cache and falling back.",
                    chatId);
                await _cache.ResetPermissionsCacheAsync(_botSettings.Type, chatId);
            }
        }

        // SilentDrop covers both a non-admin bot and a rejected ephemeral send.
        if (fallback == EphemeralFallback.SilentDrop)
        {
            return EphemeralResult.NotSent;
        }

        return await SendOrdinaryPhotoAsync(chatId, topicId, photo, caption, notice: true, culture, cancellationToken);
    }

    /// <inheritdoc/>
    public async Task EditAsync(
        long chatId,
        int? messageId,
        long receiverUserId,
        int? ephemeralMessageId,
        string text,
        CancellationToken cancellationToken,
        InlineKeyboardMarkup? replyMarkup = null,
        int? topicId = null)
    {
        // A non-null ephemeral id selects the ephemeral edit API. Its failures are logged and
        // swallowed, so the caller gets no signal that the edit did not happen.
        if (ephemeralMessageId != null)
        {
            try
            {
                await _botClient.EditEphemeralMessageText(
                    chatId,
                    receiverUserId,
                    ephemeralMessageId.Value,
                    text,
                    parseMode: ParseMode.Html,
                    replyMarkup: replyMarkup,
                    cancellationToken: cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to edit ephemeral message {EphId} for {Receiver} in chat {ChatId}",
                    ephemeralMessageId, receiverUserId, chatId);
            }

            return;
        }

        // On the ordinary path messageId must be set, because .Value on a null int? throws
        // InvalidOperationException.
        await _botClient.SafeEditMessageText(_logger, chatId, messageId!.Value, text, ParseMode.Html,
            linkPreviewOptions: LinkPreviewOptions.Disabled, replyMarkup: replyMarkup, cancellationToken: cancellationToken);
    }

    /// <inheritdoc/>
    public async Task DeleteAsync(
        long chatId,
        int? messageId,
        long receiverUserId,
        int? ephemeralMessageId,
        CancellationToken cancellationToken)
    {
        // Same split as EditAsync: an ephemeral delete never throws to the caller, and the
        // ordinary path requires messageId.
        if (ephemeralMessageId != null)
        {
            try
            {
                await _botClient.DeleteEphemeralMessage(chatId, receiverUserId, ephemeralMessageId.Value, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to delete ephemeral message {EphId} for {Receiver} in chat {ChatId}",
                    ephemeralMessageId, receiverUserId, chatId);
            }

            return;
        }

        await _botClient.TryRemoveMessage(_logger, chatId, messageId!.Value, cancellationToken);
    }

    /// <summary>
    /// Определяет, является ли бот админом чата для эфемерной отправки (список админов чата кэшируется).
    /// </summary>
    private async Task<bool> IsBotAdminAsync(long chatId, CancellationToken cancellationToken)
    {
        // The delegate fetches administrators from Telegram, and the cache provider decides when
        // to call it. Its result is keyed by bot type and chat, the same pair
        // ResetPermissionsCacheAsync clears.
        var chatAdmins = await _cache.GetChatAdminsAsync(_botSettings.Type, chatId,
            () => _botClient.GetChatAdministrators(chatId, cancellationToken: cancellationToken));
        // Only an entry whose user id equals the bot's id and whose type is
        // ChatMemberAdministrator counts as admin.
        return chatAdmins.Any(a => a.User.Id == _botClient.BotId && a is ChatMemberAdministrator);
    }

    /// <summary>
    /// Matches by HTTP-style error code 400 and a case-insensitive search of the error text, so
    /// other 400 errors are not treated as lost admin rights.
    /// </summary>
    private static bool IsBotNotAdmin(ApiRequestException ex) =>
        ex.ErrorCode == 400 && ex.Message.Contains("BOT_NOT_ADMIN", StringComparison.OrdinalIgnoreCase);

    private async Task<EphemeralResult> SendOrdinaryAsync(
        long chatId,
        int? topicId,
        string text,
        ReplyMarkup? replyMarkup,
        bool notice,
        System.Globalization.CultureInfo culture,
        CancellationToken cancellationToken)
    {
        // When the notice is due it is appended after a blank line, using the translation for the
        // resolved culture.
        var fullText = ShouldShowNotice(notice, chatId)
            ? $"{text}\n\n{Helper.GetTranslation(culture).Ephemeral_not_admin_notice}"
            : text;

        var message = await _botClient.SendMessage(
            chatId,
            fullText,
            ParseMode.Html,
            messageThreadId: topicId,
            replyMarkup: replyMarkup,
            linkPreviewOptions: LinkPreviewOptions.Disabled,
            cancellationToken: cancellationToken);

        return new EphemeralResult { IsEphemeral = false, Message = message };
    }

    private async Task<EphemeralResult> SendOrdinaryPhotoAsync(
        long chatId,
        int? topicId,
        InputFile photo,
        string caption,
        bool notice,
        System.Globalization.CultureInfo culture,
        CancellationToken cancellationToken)
    {
        // The same throttle key is shared with text sends, so a notice on a photo also suppresses
        // one on text in that chat.
        var fullCaption = ShouldShowNotice(notice, chatId)
            ? $"{caption}\n\n{Helper.GetTranslation(culture).Ephemeral_not_admin_notice}"
            : caption;

        var message = await _botClient.SendPhoto(
            chatId,
            photo,
            fullCaption,
            ParseMode.Html,
            messageThreadId: topicId,
            cancellationToken: cancellationToken);

        return new EphemeralResult { IsEphemeral = false, Message = message };
    }

    // Notice only for actual notice events (fallback-ordinary sends), throttled per chat for 6h
    private bool ShouldShowNotice(bool notice, long chatId)
    {
        // Direct ordinary sends pass notice: false and never touch the throttle cache.
        if (!notice)
        {
            return false;
        }

        var key = $"{NoticeThrottleKeyPrefix}_{_botSettings.Type}_{chatId}";
        // Example: the first fallback in a chat stores the key and shows the notice; another
        // fallback an hour later finds the key and shows none; after six hours the entry expires
        // and the next fallback shows it again.
        if (_memoryCache.TryGetValue(key, out _))
        {
            return false;
        }

        // The TimeSpan overload sets an absolute expiration relative to now, so repeated fallbacks
        // do not extend the window.
        _memoryCache.Set(key, true, NoticeThrottle);
        return true;
    }

    /// <summary>
    /// Length of the per-chat notice throttle window used by ShouldShowNotice.
    /// </summary>
    private static readonly TimeSpan NoticeThrottle = TimeSpan.FromHours(6);
}
