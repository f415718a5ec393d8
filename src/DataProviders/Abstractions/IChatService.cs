/*
 * Manages stored chats, addressed by a long Telegram chat id or an int internal chat id. It covers
 * registration, administrators, names and links, language, location, default topic, settings,
 * moving data between Telegram ids, and accessibility and reactivation. Several reads and writes
 * are asynchronous without a token, while the migration, topic and location updates accept one.
 */
using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

public interface IChatService
{
	Task<bool> AddChatAdministratorAsync(long telegramChatId, int playerId);
	Task<bool> AddChatAsync(long telegramChatId, string name, string? chatLink);
	/// <summary>
	/// Both filters are optional: useCache defaults to false and adminId to no player id.
	/// </summary>
	Task<List<ChatModel>> GetAllowedChatsAsync(bool useCache = false, int? adminId = null);
	/// <summary>
	/// Both ids are nullable, so a chat can be looked up by its Telegram id or by its internal id.
	/// </summary>
	Task<ChatModel> GetChatInfoAsync(long? telegramChatId, int? chatId = null);
	Task<string> GetChatLanguage(long telegramChatId);
	Task<bool> IsChatAdminAsync(int playerId, long telegramChatId);
	Task MigrateChatAsync(long fromTelegramChatId, long toTelegramChatId, CancellationToken cancellationToken = default);
	Task RecalculateChatDefaultTopicsAsync(CancellationToken cancellationToken = default);
	Task<bool> RemoveChatAdministratorAsync(long telegramChatId, int playerId);
	Task SetChatInaccessibleAsync(long telegramChatId, bool isInaccessible);
	Task ReactivateChatAsync(long telegramChatId);
	Task<ChatModel> UpdateChatAsync(int chatId, string name, string? chatLink);
	Task UpdateChatInfoAsync(long telegramChatId, string name, string? chatLink);
	/// <summary>
	/// Receives the Telegram ids of a message together with the acting player's id.
	/// </summary>
	Task UpdateChatLastMessageAsync(TelegramIds confirmationIds, int playerId);
	Task<ChatModel> UpdateChatLocationAsync(int chatId, Point location, CancellationToken cancellationToken = default);
	/// <summary>
	/// Sets the topic the bot posts to in a forum chat; null means the general topic.
	/// </summary>
	Task<ChatModel> UpdateChatDefaultTopicAsync(int chatId, int? topicId, CancellationToken cancellationToken = default);
	/// <summary>
	/// Every setting is nullable and defaults to null, so a call can name only the settings it
	/// passes, for example languageCode alone.
	/// </summary>
	Task<ChatModel> UpdateChatSettingsAsync(long telegramChatId, bool? removeJoinMessages = null, string? languageCode = null, TopInterval? topInterval = null, int? topLimit = null);
}
