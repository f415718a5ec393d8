/*
 * Caches Telegram data per bot type and chat. Each async getter takes a provider delegate that
 * loads the value. Reset methods clear a chat's permissions or a user's title, and IsSameTitle
 * compares a title synchronously. Short addresses are looked up by coordinates and language.
 */
using Telegram.Bot.Types;
using ALDENO.Types;

namespace ALDENO.Cache;

public interface ICacheProvider
{
	Task<bool> GetCustomTitlePermissionsAsync(BotType botType, long chatId, Func<Task<bool>> provider);
	Task<ChatMember[]> GetChatAdminsAsync(BotType botType, long chatId, Func<Task<ChatMember[]>> provider);
	Task<bool> IsReadOnlyAdminAsync(BotType botType, long chatId, long userId, Func<Task<List<long>>> provider);
	bool IsSameTitle(BotType botType, long chatId, long userId, string title);
	Task ResetPermissionsCacheAsync(BotType botType, long chatId);
	Task ResetUserTitleAsync(BotType botType, long chatId, long userId);
	Task<string> GetShortAddressAsync(double latitude, double longitude, string language, Func<Task<string>> provider);
}
