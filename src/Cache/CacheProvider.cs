/*
 * Wraps IMemoryCache for chat permissions, chat admins, read-only admins, user titles and short
 * addresses. Keys are built from a prefix plus bot type and chat id, or from coordinates and
 * language. On a miss, the caller-supplied provider loads the value. Each kind of entry has its
 * own SemaphoreSlim, so for that kind only one load or removal runs at a time across all chats.
 * The factories set no expiration, so entries stay until a reset method removes them or the cache
 * evicts them.
 */
using Microsoft.Extensions.Caching.Memory;
using Telegram.Bot.Types;
using ALDENO.Types;

namespace ALDENO.Cache;

public class CacheProvider(IMemoryCache cache) : ICacheProvider
{
    private const string CACHE_PREFIX_BOT_CHAT_PERMISSIONS = "BotChatPermissions";
    private const string CACHE_PREFIX_BOT_CHAT_PLAYER_RATING = "BotChatPlayerRating";
    private const string CACHE_PREFIX_READ_ONLY_ADMINS = "ReadOnlyAdmins";
    private const string CACHE_PREFIX_BOT_CHAT_ADMINS = "ChatAdmins";
    private const string CACHE_PREFIX_ADDRESSES = "Addresses";

    /// <summary>
    /// One semaphore per kind, not per key, so a slow provider for one chat delays loads of the
    /// same kind for every other chat.
    /// </summary>
    private readonly SemaphoreSlim _semaphorePermissions = new SemaphoreSlim(1);
    private readonly SemaphoreSlim _semaphoreAdminsRO = new SemaphoreSlim(1);
    private readonly SemaphoreSlim _semaphoreUserTitles = new SemaphoreSlim(1);
    private readonly SemaphoreSlim _semaphoreAdmins = new SemaphoreSlim(1);
    private readonly SemaphoreSlim _semaphoreAddress = new SemaphoreSlim(1);

    private readonly IMemoryCache _cache = cache;

    public static TimeSpan ChatPermissionsCacheRefreshInterval => TimeSpan.FromDays(1);

    public async Task<bool> GetCustomTitlePermissionsAsync(BotType botType, long chatId, Func<Task<bool>> provider)
    {
        var key = CreateBotChatPermissionsKey(botType, chatId);
        await _semaphorePermissions.WaitAsync();
        try
        {
            // The provider runs only on a miss and inside the semaphore. Concurrent callers for
            // the same key wait, then read the cached value instead of calling the provider again.
            return await _cache.GetOrCreateAsync(key, _ => provider());
        }
        finally
        {
            _semaphorePermissions.Release();
        }
    }

    /// <summary>
    /// Cached method to get chat admins. Provider is used to get chat admins from Telegram server and cache them.
    /// </summary>
    public async Task<ChatMember[]> GetChatAdminsAsync(BotType botType, long chatId, Func<Task<ChatMember[]>> provider)
    {
        var key = CreateBotChatAdminsKey(botType, chatId);
        await _semaphoreAdmins.WaitAsync();
        try
        {
            // A null result is cached as null, so every later call for this chat maps it to an
            // empty array until the entry is reset.
            return await _cache.GetOrCreateAsync(key, _ => provider()) ?? [];
        }
        finally
        {
            _semaphoreAdmins.Release();
        }
    }

    public async Task<string> GetShortAddressAsync(double latitude, double longitude, string language, Func<Task<string>> provider)
    {
        var key = CreateShortAddressKey(latitude, longitude, language);
        await _semaphoreAddress.WaitAsync();
        try
        {
            // Each exact coordinate pair and language gets its own entry. The doubles are
            // formatted with the current culture when the key is built.
            return await _cache.GetOrCreateAsync(key, _ => provider());
        }
        finally
        {
            _semaphoreAddress.Release();
        }
    }

    public async Task<bool> IsReadOnlyAdminAsync(BotType botType, long chatId, long userId, Func<Task<List<long>>> provider)
    {
        var key = CreateReadOnlyAdminsKey(botType, chatId);
        await _semaphoreAdminsRO.WaitAsync();
        List<long> admins;
        try
        {
            admins = await _cache.GetOrCreateAsync(key, _ => provider());
        }
        finally
        {
            _semaphoreAdminsRO.Release();
        }

        // The membership check runs after the semaphore is released, on the cached list.
        return admins.Contains(userId);
    }

    /// <summary>
    /// Works as a change detector without taking a semaphore. For example, "A" returns false and
    /// stores it, "A" again returns true, and "B" returns false and replaces it.
    /// </summary>
    public bool IsSameTitle(BotType botType, long chatId, long userId, string title)
    {
        var key = CreateBotChatUserTitleKey(botType, chatId, userId);
        if (_cache.TryGetValue(key, out var value) && (string)value == title)
        {
            return true;
        }

        _cache.Set(key, title);
        return false;
    }

    public async Task ResetUserTitleAsync(BotType botType, long chatId, long userId)
    {
        var key = CreateBotChatUserTitleKey(botType, chatId, userId);
        await _semaphoreUserTitles.WaitAsync();
        // After removal, the next IsSameTitle call for this user returns false.
        _cache.Remove(key);
        _semaphoreUserTitles.Release();
    }

    /// <summary>
    /// Reset permissions cache.
    /// </summary>
    public async Task ResetPermissionsCacheAsync(BotType botType, long chatId)
    {
        // Clears permissions, read-only admins and admins for the chat. Each semaphore is taken
        // and released in turn, so no two are held at once. User titles are not cleared here.
        await _semaphorePermissions.WaitAsync();
        _cache.Remove(CreateBotChatPermissionsKey(botType, chatId));
        _semaphorePermissions.Release();
        await _semaphoreAdminsRO.WaitAsync();
        _cache.Remove(CreateReadOnlyAdminsKey(botType, chatId));
        _semaphoreAdminsRO.Release();
        await _semaphoreAdmins.WaitAsync();
        _cache.Remove(CreateBotChatAdminsKey(botType, chatId));
        _semaphoreAdmins.Release();
    }

    private static string CreateBotChatPermissionsKey(BotType botType, long chatId)
    {
        return $"{CACHE_PREFIX_BOT_CHAT_PERMISSIONS}_{botType}_{chatId}";
    }

    private static string CreateBotChatAdminsKey(BotType botType, long chatId)
    {
        return $"{CACHE_PREFIX_BOT_CHAT_ADMINS}_{botType}_{chatId}";
    }

    private static string CreateBotChatUserTitleKey(BotType botType, long chatId, long? userId = null)
    {
        // A null userId gives a key ending in an underscore. The calls shown always pass a user
        // id.
        return userId == null
            ? $"{CACHE_PREFIX_BOT_CHAT_PLAYER_RATING}_{botType}_{chatId}_"
            : $"{CACHE_PREFIX_BOT_CHAT_PLAYER_RATING}_{botType}_{chatId}_{userId}";
    }

    private static string CreateReadOnlyAdminsKey(BotType botType, long chatId)
    {
        return $"{CACHE_PREFIX_READ_ONLY_ADMINS}_{botType}_{chatId}";
    }

    private static string CreateShortAddressKey(double latitude, double longitude, string language)
    {
        return $"{CACHE_PREFIX_ADDRESSES}_{latitude}_{longitude}_{language}";
    }
}
