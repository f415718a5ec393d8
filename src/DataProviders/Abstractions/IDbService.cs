/*
 * Declares data operations on players, their hands and ratings. Users and hands can be fetched or
 * created on demand by Telegram id, username or internal player id. It also covers guest players,
 * rating imports and comments, reminder attempts, private-message permission, inactivity queries
 * and notifications, and qualification points. Paged name search, player merging, exception
 * logging and security auditing complete the set.
 */
using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Models;
using ALDENO.Pagination;
using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

public interface IDbService
{
	Task UpdateReminderAttemptsAsync(int gameId, short reminderAttempts);
	/// <summary>
	/// Besides the new rating and game count, it records the rating system name, the external
	/// rating and the profile link. updatedBy may be omitted.
	/// </summary>
	Task<bool> ImportRatingAsync(int handId, int newRating, int newGames, string ratingSystem, int externalRating, string profileLink, PlayerModel? updatedBy = null);
	Task UpdateRatingCommentAsync(int handId, string comment);
	/// <summary>
	/// telegramUserId is nullable, so a username can be stored without a known Telegram user id.
	/// </summary>
	Task<PlayerModel> UpdateTelegramUserIdAsync(string telegramUsername, long? telegramUserId, string name, string languageCode);
	Task UpdatePMAllowedStatusAsync(long telegramUserId, bool isPMAllowed);
	Task<HandModel> GetHandAsync(int handId, bool includeHands = false);
	/// <summary>
	/// The result is nullable, so callers must handle the case where no player is returned.
	/// </summary>
	Task<PlayerModel?> GetOrCreateUserByTelegramUsernameAsync(string telegramUsername);
	Task<PlayerModel> CreateGuestPlayerAsync(string name, CancellationToken cancellationToken = default);
	Task<PlayerModel> GetOrCreateUserByTelegramIdAsync(long telegramId, string telegramUsername, string name, long? telegramChatId, string languageCode, CancellationToken cancellationToken = default);
	/// <summary>
	/// These three overloads find or create a hand of one hand type. They identify the player by
	/// internal id, by username, or by full Telegram details including the chat and language.
	/// </summary>
	Task<HandModel> GetOrCreatePlayerHandAsync(int playerId, HandType handType, CancellationToken cancellationToken = default);
	Task<HandModel> GetOrCreatePlayerHandAsync(string telegramUsername, HandType handType, CancellationToken cancellationToken = default);
	Task<HandModel> GetOrCreatePlayerHandAsync(long telegramId, string telegramUsername, string name, long telegramChatId, string languageCode, HandType handType, CancellationToken cancellationToken = default);
	/// <summary>
	/// Returns matching players with page info. Optional arguments add chats and images, include
	/// empty players, give a search origin point, exclude player ids, or pass the raw query text.
	/// </summary>
	Task<(List<SearchPlayerResults> Players, PageInfo PageInfo)> SearchByName(string pattern, PageInfo pageInfo, bool includeChats = false, bool includeImages = false, bool includeEmptyPlayers = false, Point? searchFrom = null, IEnumerable<int>? excludedPlayerIds = null, string? rawQuery = null, CancellationToken cancellationToken = default);
	/// <summary>
	/// Takes its threshold as a number of days.
	/// </summary>
	Task<List<HandModel>> GetInactivePlayersAsync(int inactiveDays, CancellationToken cancellationToken = default);
	/// <summary>
	/// Like the query above, but for players without notifications, with its own day threshold.
	/// </summary>
	Task<List<HandModel>> GetInactivePlayersWithoutNotificationsAsync(int inactiveNotificationsDays, CancellationToken cancellationToken = default);
	Task UpdateQualificationPointsAsync(int handId, int qualificationPoints);
	Task SetInactiveNotification(int handId);

	/// <summary>
	/// mergeFields defaults to false, and fieldOverrides maps field names to bool choices.
	/// </summary>
	Task MergePlayersAsync(int sourcePlayerId, int destinationPlayerId, bool mergeFields = false, IReadOnlyDictionary<string, bool>? fieldOverrides = null, CancellationToken cancellationToken = default);

	Task SaveExceptionLogAsync(ExceptionLogModel log, CancellationToken cancellationToken = default);

	/// <summary>
	/// The old and new values, IP address and user agent are nullable strings written with the
	/// audit event.
	/// </summary>
	Task WriteSecurityAuditAsync(int playerId, SecurityAuditEvent auditEvent, string? oldValue, string? newValue, string? ipAddress, string? userAgent, CancellationToken cancellationToken = default);
}
