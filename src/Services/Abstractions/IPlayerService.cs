namespace ALDENO.Services.Abstractions;

using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ALDENO.DataProviders.Models;
using ALDENO.Types;
using ALDENO.Types.ApiResponses;
using ALDENO.PushNotifications;

/// <summary>
/// Player operations: lookup by id or Telegram token, Telegram and FCM token registration, avatar
/// and location updates, merging two players, rating history by HandType, and language and
/// main-hand settings. The cancellation token is optional on some methods and required on others.
/// </summary>
public interface IPlayerService
{
	Task AddTelegramTokenAsync(
		int playerId,
		Guid token);

	/// <summary>
	/// Each include flag defaults to false, so a plain GetPlayerAsync(id) asks for none of the
	/// hands, chats or images.
	/// </summary>
	Task<PlayerModel> GetPlayerAsync(
		int playerId,
		bool includeHands = false,
		bool includeChats = false,
		bool includeImages = false,
		CancellationToken cancellationToken = default);

	Task<PlayerModel> GetPlayerByTelegramTokenAsync(
		Guid token,
		CancellationToken cancellationToken = default);

	Task<List<FcmToken>> GetFcmTokensAsync(
		PlayerModel player,
		CancellationToken cancellationToken = default);

	Task SetInactiveFcmTokenAsync(
		string token,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// The overloads take either a loaded PlayerModel or a player id; imageName is a Guid, the type
	/// that IImageStore's upload and set methods return.
	/// </summary>
	Task SetAvatarImageAsync(
		PlayerModel player,
		Guid imageName,
		string telegramFileId = null,
		CancellationToken cancellationToken = default);

	Task SetAvatarImageAsync(
		int playerId,
		Guid imageName,
		string telegramFileId = null,
		CancellationToken cancellationToken = default);

	Task<bool> ShouldUpdateAvatarAsync(
		int playerId,
		string telegramFileId,
		CancellationToken cancellationToken = default);

	Task UpdateLastAvatarCheckAsync(
		int playerId,
		CancellationToken cancellationToken = default);

	Task<PlayerModel> UpdatePlayerLocationAsync(
		int playerId,
		Point location,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// MergePlayersAsync takes a PlayerModel to merge into a player id. PreviewMergeAsync returns
	/// two players as a First and Second tuple, and MergePlayersByIdAsync takes two ids plus
	/// per-field bool overrides keyed by string.
	/// </summary>
	Task<PlayerModel> MergePlayersAsync(
		int playerId,
		PlayerModel mergingPlayer,
		CancellationToken cancellationToken);

	Task<(PlayerModel First, PlayerModel Second)> PreviewMergeAsync(
		int playerId1,
		int playerId2,
		CancellationToken cancellationToken);

	Task<PlayerModel> MergePlayersByIdAsync(
		int playerId1,
		int playerId2,
		IReadOnlyDictionary<string, bool> fieldOverrides,
		CancellationToken cancellationToken);

	Task<IList<RatingPoint>> GetRatingHistoryAsync(
		int playerId,
		HandType handType,
		CancellationToken cancellationToken);

	Task<IList<RatingPoint>> GetDashboardRatingHistoryAsync(
		int playerId,
		HandType handType,
		CancellationToken cancellationToken);

	Task<RatingPoint> GetRatingRecordAsync(
		int playerId,
		HandType handType,
		CancellationToken cancellationToken);

	/// <summary>
	/// Returns a bool, unlike RemoveFcmTokenAsync, and takes the FcmPlatform alongside the token.
	/// </summary>
	Task<bool> AddFcmTokenAsync(
		int playerId,
		string token,
		FcmPlatform platform,
		CancellationToken cancellationToken);

	Task RemoveFcmTokenAsync(
		int playerId,
		string token,
		CancellationToken cancellationToken);

	Task<PlayerModel> SetPreferredLanguageAsync(
		int playerId,
		string languageCode,
		CancellationToken cancellationToken);

	Task<PlayerModel> SetMainHandAsync(
		int playerId,
		HandSide mainHand,
		CancellationToken cancellationToken);
}
