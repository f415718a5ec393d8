namespace ALDENO.DataProviders;

using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using Abstractions;

using Configuration;

using Exceptions;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

using Models;

using NetTopologySuite.Geometries;

using Types;

/// <summary>
/// Provides methods to manage the chats.
/// </summary>
internal class ChatService : SqlServicesBase, IChatService
{
    private IMemoryCache _cache;

    private readonly ILogger<ChatService> _logger;

    /// <summary>
    /// One key for the whole chat list. Every write method in this class that clears the cache
    /// removes this key.
    /// </summary>
    private const string AllowedChatsCacheKey = "ChatService.AllowedChats";

    /// <summary>
    /// Initializes a new instance of the <see cref="ChatService"/> class.
    /// </summary>
    /// <param name="loggerFactory">The logger factory.</param>
    /// <param name="connectionString">Connection string for the database.</param>
    /// <param name="timeProvider">Timeprovider dependency injected for testing purposes.</param>
    /// <param name="cache">Cach dependency</param>
    public ChatService(
        ILoggerFactory loggerFactory,
        string connectionString,
        TimeProvider timeProvider,
        IMemoryCache cache)
        : base(loggerFactory, connectionString, timeProvider)
    {
        _cache = cache;
        _logger = loggerFactory.CreateLogger<ChatService>();
    }

    /// <summary>
    /// Adds a chat admin to the chat.
    /// When you call Add on a relational collection (List<T>, ICollection<T>, IList<T>, etc.) on a navigation property of a tracked
    /// entity, Entity Framework Core sees it as a state change on that entity and automatically inserns rows into the join table
    /// (in many-to-many) or updates the FK (one-to-many) when you call SaveChanges().
    ///
    /// Be sure to save the changes to the database, by calling SaveChanges().
    /// </summary>
    /// <param name="telegramChatId">Id of the chat in Telegram.</param>
    /// <param name="playerId">Id of the player to add as an administrator.</param>
    public async Task<bool> AddChatAdministratorAsync(long telegramChatId, int playerId)
    {
        using var context = GetContext();
        // SingleAsync throws if the chat isn't registered. A missing player throws
        // ArgumentNullException instead of returning false.
        var chat = await QueryChatSettingsInternal(telegramChatId, context).SingleAsync();
        var player = await context.Players.FindAsync(playerId) ?? throw new ArgumentNullException(nameof(playerId), "Player id not found.");

        // The Admins collection and the player come from the same context, so Contains compares
        // tracked instances. A player who is already an admin returns false and nothing is
        // written.
        if (chat.Admins.Contains(player))
        {
            return false;
        }

        chat.Admins.Add(player);
        await context.SaveChangesAsync();

        InvalidateAllowedChatsCache();

        return true;
    }

    /// <summary>
    /// Add new chat to the database.
    /// </summary>
    /// <param name="telegramChatId">Telegram chat id of the new chat.</param>
    /// <param name="name">Name of the chat.</param>
    /// <param name="chatLink">Link to join the chat.</param>
    public async Task<bool> AddChatAsync(long telegramChatId, string name, string chatLink)
    {
        using var context = GetContext();
        // A duplicate Telegram id returns false and leaves the existing row unchanged.
        var existingChat = await context.Chats.AsNoTracking().FirstOrDefaultAsync(ch => ch.TelegramChatId == telegramChatId);
        if (existingChat != null)
        {
            return false;
        }

        var newChat = new ChatModel
        {
            TelegramChatId = telegramChatId,
            Name = name,
            ChatLink = chatLink,
        };

        await context.Chats.AddAsync(newChat);
        await context.SaveChangesAsync();

        InvalidateAllowedChatsCache();

        return true;
    }

    /// <summary>
    /// Gets all chats the game organizer is an admin of.
    /// </summary>
    /// <param name="adminId">Id of the player to find chats of.</param>
    public async Task<List<ChatModel>> GetAllowedChatsAsync(bool useCache = false, int? adminId = null)
    {
        // The cache holds only the full, unfiltered chat list. An admin filter is applied to a
        // copy, and the full list is also returned as a copy, so callers can't change the cached
        // list itself. The ChatModel objects inside are still shared with the cache.
        if (useCache && _cache.TryGetValue(AllowedChatsCacheKey, out List<ChatModel>? cachedChats) && cachedChats != null)
        {
            // Apply the same filtering on the returned cached list
            return adminId.HasValue ? (from s in cachedChats where s.Admins.Any(p => p.Id == adminId.Value) select s).ToList() : [.. cachedChats];
        }

        // Cache miss — load from DB
        using var context = GetContext();
        var query = context.Chats
            .AsNoTracking()
            .Include(s => s.Admins);

        if (!adminId.HasValue)
        {
            var allChats = await query.ToListAsync();

            // Only the unfiltered load fills the cache. Admin-filtered results are never cached,
            // so a later unfiltered call still gets every chat.
            _cache.Set(AllowedChatsCacheKey, allChats);
            return [.. allChats];
        }

        return await query.Where(s => s.Admins.Any(p => p.Id == adminId.Value)).ToListAsync();
    }

    private void InvalidateAllowedChatsCache() => _cache.Remove(AllowedChatsCacheKey);

    /// <summary>
    /// Get the chat language code based on the specified Telegram chat ID.
    /// </summary>
    /// <param name="telegramChatId">The Telegram chat ID.</param>
    public async Task<string> GetChatLanguage(long telegramChatId)
    {
        // Reads from the cached list to avoid a database call on every message. A chat that isn't
        // in the list falls back to the configured default language.
        var chat = (await GetAllowedChatsAsync(useCache: true)).FirstOrDefault(ch => ch.TelegramChatId == telegramChatId);
        return chat?.LanguageCode ?? AldenoConfiguration.LanguageCode;
    }

    /// <summary>
    /// Gets a specified chat from the database.
    /// </summary>
    /// <remarks>Either the chat id or <paramref name="telegramChatId"/> must be provided.</remarks>
    /// <param name="telegramChatId">Id of the chat in Telegram.</param>
    /// <param name="chatId">The Id in ALDENO.</param>
    public async Task<ChatModel?> GetChatInfoAsync(long? telegramChatId, int? chatId = null)
    {
        // With neither id given, there is nothing to look up. When both are given, the Telegram id
        // is used and chatId is ignored.
        if (telegramChatId == null && chatId == null)
        {
            return null;
        }

        using var context = GetContext();

        var query = context.Chats
            .AsNoTracking()
            .Include(ch => ch.Admins);

        ChatModel? chat;
        if (telegramChatId != null)
        {
            chat = await query.FirstOrDefaultAsync(c => c.TelegramChatId == telegramChatId);
        }
        else
        {
            chat = await query.FirstOrDefaultAsync(c => c.Id == chatId);
        }

        return chat;
    }

    /// <summary>
    /// Migrate all references from one Telegram chat to another,
    /// merging ChatModel records into a single one, and updating dialogs.
    /// </summary>
    public async Task MigrateChatAsync(long fromTelegramChatId, long toTelegramChatId, CancellationToken cancellationToken = default)
    {
        if (fromTelegramChatId == toTelegramChatId)
        {
            return; // nothing to do
        }

        // The merge runs inside a serializable transaction so the source and target rows can't
        // change between reading and saving. The lambda returns whether anything was written,
        // which decides whether the cache is cleared afterwards.
        var shouldInvalidateChatCache = await ExecuteInTransactionAsync(async context =>
        {
            var sourceChat = await context.Chats
                .AsSplitQuery()
                .Include(ch => ch.PlayersChats).ThenInclude(pc => pc.Player)
                .Include(ch => ch.Admins)
                .FirstOrDefaultAsync(ch => ch.TelegramChatId == fromTelegramChatId, cancellationToken);

            if (sourceChat == null)
            {
                _logger.LogWarning(
                    $"Unable to migrate from {fromTelegramChatId} to {toTelegramChatId}, source chat not found");
                return false;
            }

            // Dialogs are repointed to the new Telegram id in both branches, whether the target
            // chat exists or not. The changes are tracked and written by the single SaveChanges
            // below.
            await context.Dialogs
                .Where(ch => ch.TelegramChatId == fromTelegramChatId)
                .ForEachAsync(ch => ch.TelegramChatId = toTelegramChatId, cancellationToken);

            var targetChat = await context.Chats
                .AsSplitQuery()
                .Include(ch => ch.PlayersChats).ThenInclude(pc => pc.Player)
                .Include(ch => ch.Admins)
                .FirstOrDefaultAsync(ch => ch.TelegramChatId == toTelegramChatId, cancellationToken);

            // With no chat at the target id, the source row keeps its Id, admins, players and
            // games and only takes the new Telegram id.
            if (targetChat == null)
            {
                // No conflict: simple rename
                sourceChat.TelegramChatId = toTelegramChatId;
            }
            else
            {
                // Both chats were loaded by the same context, so a shared admin is the same
                // tracked instance and Contains skips it. This keeps duplicate rows out of the
                // join table.
                foreach (var admin in sourceChat.Admins)
                {
                    if (!targetChat.Admins.Contains(admin))
                    {
                        targetChat.Admins.Add(admin);
                    }
                }

                foreach (var playerChat in sourceChat.PlayersChats)
                {
                    // Players are matched by the Player navigation instance. A player already in
                    // the target keeps the target's LastActivity, and the source's value is
                    // dropped.
                    if (targetChat.PlayersChats.All(ch => ch.Player != playerChat.Player))
                    {
                        targetChat.PlayersChats.Add(new PlayersChatsModel
                        {
                            Player = playerChat.Player,
                            Chat = targetChat,
                            LastActivity = playerChat.LastActivity,
                        });
                    }
                }

                // Games are moved to the target before the source row is removed, so no game still
                // points at the deleted chat when changes are saved.
                await context.Games
                    .Where(g => g.ChatId == sourceChat.Id)
                    .ForEachAsync(g => g.ChatId = targetChat.Id, cancellationToken);

                // The source chat is deleted only after its admins, players, games and dialogs
                // have been moved to the target.
                context.Chats.Remove(sourceChat);
            }

            await context.SaveChangesAsync(cancellationToken);
            return true;
        }, IsolationLevel.Serializable, cancellationToken);

        // The cache is cleared only after the transaction returns, and only when a migration
        // happened. A missing source chat leaves the cache untouched.
        if (shouldInvalidateChatCache)
        {
            InvalidateAllowedChatsCache();
        }
    }

    public async Task RecalculateChatDefaultTopicsAsync(CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var chats = await context.Chats.ToListAsync(cancellationToken);

        foreach (var chat in chats)
        {
            // Looks at the chat's 100 newest games by Id and picks the topic used most often among
            // them. For example, with 60 games in topic 5 and 40 in topic 9, the result is 5. A
            // chat with no games gets null, which clears its default topic. When two topics have
            // the same count, the order between them isn't fixed by this query.
            var topicWithMostGames = await context.Games
                .Where(g => g.Chat != null && g.Chat.TelegramChatId == chat.TelegramChatId)
                .OrderByDescending(g => g.Id)
                .Take(100)
                .GroupBy(g => g.TelegramTopicId)
                .Select(gr => new { TelegramTopicId = gr.Key, Count = gr.Count() })
                .OrderByDescending(gr => gr.Count)
                .Select(gr => (int?)gr.TelegramTopicId)
                .FirstOrDefaultAsync(cancellationToken);

            if (chat.DefaultTopicId != topicWithMostGames)
            {
                _logger.LogInformation(
                        "Default topic {old} was updated to {new} for chat {chat}",
                        chat.DefaultTopicId,
                        topicWithMostGames,
                        chat);
            }

            // Assigned even when unchanged. Entity Framework writes only the properties that
            // actually changed, and all chats are saved in one call after the loop.
            chat.DefaultTopicId = topicWithMostGames;
        }

        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Remove the link between the chat and the player as an administrator.
    /// </summary>
    /// <param name="telegramChatId">Id of the chat in Telegram.</param>
    /// <param name="playerId">Id of the player to remove as an administrator.</param>
    public async Task<bool> RemoveChatAdministratorAsync(long telegramChatId, int playerId)
    {
        using var context = GetContext();
        var chat = await QueryChatSettingsInternal(telegramChatId, context).SingleAsync();
        var player = await context.Players.FindAsync(playerId) ?? throw new ArgumentNullException(nameof(playerId), "Player id not found.");

        if (!chat.Admins.Contains(player))
        {
            return false;
        }

        chat.Admins.Remove(player);
        await context.SaveChangesAsync();

        InvalidateAllowedChatsCache();
        return true;
    }

    /// <summary>
    /// Mark chat as inaccessible for logging and cleanup purposes.
    /// </summary>
    /// <param name="telegramChatId">Telegram chat id of the chat.</param>
    /// <param name="isInaccessible">True when the system lost access to the chat (bot removed, group deleted).</param>
    public async Task SetChatInaccessibleAsync(long telegramChatId, bool isInaccessible)
    {
        using var context = GetContext();
        var chat = await context.Chats.FirstOrDefaultAsync(c => c.TelegramChatId == telegramChatId);
        // Returns early for an unknown chat or an unchanged flag, so nothing is saved and the
        // cache is kept.
        if (chat == null || chat.IsInaccessible == isInaccessible)
        {
            return;
        }

        chat.IsInaccessible = isInaccessible;
        await context.SaveChangesAsync();

        InvalidateAllowedChatsCache();
    }

    /// <summary>
    /// Reactivate a chat that previously became inaccessible.
    /// </summary>
    /// <param name="telegramChatId">Telegram chat id of the chat.</param>
    public async Task ReactivateChatAsync(long telegramChatId)
    {
        // The cached list is checked first, so a chat the cache shows as accessible costs no
        // database write.
        var allowedChats = await GetAllowedChatsAsync(useCache: true);

        var chat = allowedChats.FirstOrDefault(c => c.TelegramChatId == telegramChatId);
        if (chat == null || !chat.IsInaccessible)
        {
            return;
        }

        await SetChatInaccessibleAsync(telegramChatId, isInaccessible: false);
    }

    public async Task<ChatModel> UpdateChatAsync(
        int chatId,
        string? name,
        string? chatLink)
    {
        using var context = GetContext();

        var chat = await context.Chats.SingleAsync(ch => ch.Id == chatId);

        // A null or blank value keeps the stored name or link, so a partial update can't clear
        // them.
        if (!string.IsNullOrWhiteSpace(name))
        {
            chat.Name = name;
        }
        if (!string.IsNullOrWhiteSpace(chatLink))
        {
            chat.ChatLink = chatLink;
        }

        // UpdateDate is stamped even when neither field changed.
        chat.UpdateDate = _now();
        await context.SaveChangesAsync();

        InvalidateAllowedChatsCache();
        return chat;
    }

    /// <summary>
    /// Update chat info with data from the updated chat in Telegram.
    /// </summary>
    /// <param name="telegramChatId">Telegram chat id of the chat.</param>
    /// <param name="name">Name of the chat.</param>
    /// <param name="chatLink">Link to join the chat.</param>
    public async Task UpdateChatInfoAsync(long telegramChatId, string? name, string? chatLink)
    {
        using var context = GetContext();

        var chat = await context.Chats
            .FirstOrDefaultAsync(ch => ch.TelegramChatId == telegramChatId);

        if (chat == null)
        {
            return;
        }

        // As in UpdateChatAsync, null or blank values keep the stored name and link.
        if (!string.IsNullOrWhiteSpace(name))
        {
            chat.Name = name;
        }
        if (!string.IsNullOrWhiteSpace(chatLink))
        {
            chat.ChatLink = chatLink;
        }

        chat.UpdateDate = _now();
        await context.SaveChangesAsync();

        InvalidateAllowedChatsCache();
    }

    /// <summary>
    /// Keep track of the last message in the chat to later remove it (not used in message commands).
    /// </summary>
    /// <param name="confirmationIds">The chat and message ids.</param>
    /// <param name="playerId">The player who triggered a timed bot update.</param>
    public async Task UpdateChatLastMessageAsync(TelegramIds confirmationIds, int playerId)
    {
        using var context = GetContext();

        // An unknown chat is skipped without an error. This method doesn't clear the cached chat
        // list, so cached LastMessageId values are not refreshed here.
        var chat = await context.Chats.FirstOrDefaultAsync(c => c.TelegramChatId == confirmationIds.ChatId);
        if (chat != null)
        {
            chat.LastMessageId = confirmationIds.MessageId;
            chat.LastMessagePlayerId = playerId;
        }

        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Update the location of the chat.
    /// </summary>
    /// <param name="chatId">Id of the chat in ALDENO.</param>
    /// <param name="location">Coordinate in GEO format.</param>
    public async Task<ChatModel> UpdateChatLocationAsync(int chatId, Point? location, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();

        // Throws ChatNotFoundException instead of returning null when the id is unknown.
        var chat = await context.Chats
            .FindAsync([chatId], cancellationToken) ?? throw new ChatNotFoundException(chatId);

        // A null location clears the stored location.
        chat.Location = location;

        await context.SaveChangesAsync(cancellationToken);

        InvalidateAllowedChatsCache();
        return chat;
    }

    public async Task<ChatModel> UpdateChatDefaultTopicAsync(int chatId, int? topicId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var chat = await context.Chats
            .FindAsync([chatId], cancellationToken) ?? throw new ChatNotFoundException(chatId);
        chat.DefaultTopicId = topicId;
        await context.SaveChangesAsync(cancellationToken);

        InvalidateAllowedChatsCache();
        return chat;
    }

    /// <summary>
    /// Update the setting in the <see cref="ChatModel"/> in the database.
    /// </summary>
    public async Task<ChatModel?> UpdateChatSettingsAsync(
        long telegramChatId,
        bool? removeJoinMessages = null,
        string? languageCode = null,
        TopInterval? topInterval = null,
        int? topLimit = null)
    {
        using var context = GetContext();

        var chat = await QueryChatSettingsInternal(telegramChatId, context).SingleOrDefaultAsync();
        // An unregistered chat returns null instead of throwing.
        if (chat == null)
        {
            return null;
        }

        // Each null argument leaves that setting as it is. Only the values that were passed are
        // overwritten.
        if (removeJoinMessages != null)
        {
            chat.RemoveJoinMessages = removeJoinMessages.Value;
        }
        if (languageCode != null)
        {
            chat.LanguageCode = languageCode;
        }
        if (topInterval != null)
        {
            chat.TopInterval = topInterval.Value;
        }
        if (topLimit != null)
        {
            chat.TopLimit = topLimit.Value;
        }

        await context.SaveChangesAsync();
        InvalidateAllowedChatsCache();
        return chat;
    }

    /// <summary>
    /// Returns a tracked query with Admins loaded, so callers can use Contains, Add and Remove on
    /// the collection and save it. Callers decide between Single and SingleOrDefault.
    /// </summary>
    private static IIncludableQueryable<ChatModel, IList<PlayerModel>> QueryChatSettingsInternal(
        long telegramChatId,
        TTRatingDB context)
        => context.Chats.Where(s => s.TelegramChatId == telegramChatId).Include(s => s.Admins);

    /// <summary>
    /// Determine whether the user is admin of the chat.
    /// </summary>
    /// <param name="playerId">Id of the user to check.</param>
    /// <param name="telegramChatId">Id of the chat in Telegram.</param>
    public async Task<bool> IsChatAdminAsync(int playerId, long telegramChatId)
    {
        // Reads the database directly instead of the cache, so admin changes are seen right away.
        var chat = await GetChatInfoAsync(telegramChatId);
        return chat != null && chat.Admins.Any(p => p.Id == playerId);
    }
}
