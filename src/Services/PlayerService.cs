/*
 * Exposes player operations. Nearly every method passes its arguments unchanged to the player
 * repository. Merging is the exception: it calls the database service's merge and then reloads the
 * destination player with its hands through LoadPlayerAsync. LoadPlayerAsync turns a missing
 * player into PlayerNotFoundException. PreviewMergeAsync loads the source and then the
 * destination, and MergePlayersByIdAsync reuses it so that a merge runs only when both players
 * exist.
 */
using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;
using ALDENO.PushNotifications;
using ALDENO.Services.Abstractions;
using ALDENO.Types;
using ALDENO.Types.ApiResponses;

namespace ALDENO.Services;

/// <summary>
/// Player operations: most calls are handed on to the player repository; merges go through the
/// database service after both players have been loaded.
/// </summary>
public class PlayerService : IPlayerService
{
    private readonly IPlayerRepository _playerRepository;
    private readonly IDbService _database;

    public PlayerService(IPlayerRepository _playerRepository, IDbService _database)
    {
        this._playerRepository = _playerRepository;
        this._database = _database;
    }

    public Task AddTelegramTokenAsync(int playerId, Guid token) =>
        _playerRepository.AddTelegramTokenAsync(playerId, token);

    /// <summary>
    /// Each include flag defaults to false; the repository decides what related data each flag
    /// loads.
    /// </summary>
    public Task<PlayerModel> GetPlayerAsync(int playerId, bool includeHands = false, bool includeChats = false, bool includeImages = false, CancellationToken cancellationToken = default) =>
        _playerRepository.GetPlayerAsync(playerId, includeHands, includeChats, includeImages, cancellationToken);

    public Task<PlayerModel> GetPlayerByTelegramTokenAsync(Guid token, CancellationToken cancellationToken = default) =>
        _playerRepository.GetPlayerByTelegramTokenAsync(token, cancellationToken);

    public Task<List<FcmToken>> GetFcmTokensAsync(PlayerModel player, CancellationToken cancellationToken = default) =>
        _playerRepository.GetFcmTokensAsync(player, cancellationToken);

    public Task SetInactiveFcmTokenAsync(string token, CancellationToken cancellationToken = default) =>
        _playerRepository.SetInactiveFcmTokenAsync(token, cancellationToken);

    public Task SetAvatarImageAsync(PlayerModel player, Guid imageName, string telegramFileId = null, CancellationToken cancellationToken = default) =>
        _playerRepository.SetAvatarImageAsync(player, imageName, telegramFileId, cancellationToken);

    public Task SetAvatarImageAsync(int playerId, Guid imageName, string telegramFileId = null, CancellationToken cancellationToken = default) =>
        _playerRepository.SetAvatarImageAsync(playerId, imageName, telegramFileId, cancellationToken);

    public Task<bool> ShouldUpdateAvatarAsync(int playerId, string telegramFileId, CancellationToken cancellationToken = default) =>
        _playerRepository.ShouldUpdateAvatarAsync(playerId, telegramFileId, cancellationToken);

    public Task UpdateLastAvatarCheckAsync(int playerId, CancellationToken cancellationToken = default) =>
        _playerRepository.UpdateLastAvatarCheckAsync(playerId, cancellationToken);

    public Task<PlayerModel> UpdatePlayerLocationAsync(int playerId, Point location, CancellationToken cancellationToken = default) =>
        _playerRepository.UpdatePlayerLocationAsync(playerId, location, cancellationToken);

    /// <summary>
    /// Moves mergingPlayer into the player with id playerId and returns that player as it is after
    /// the merge; the destination keeps its own field values.
    /// </summary>
    public async Task<PlayerModel> MergePlayersAsync(int playerId, PlayerModel mergingPlayer, CancellationToken cancellationToken)
    {
        // The database call takes the source id first and the destination second, the reverse of
        // this method's parameters. mergeFields is left at its default here, while
        // MergePlayersByIdAsync passes true with the caller's overrides.
        await _database.MergePlayersAsync(mergingPlayer.Id, playerId, cancellationToken: cancellationToken);
        // Reloading after the merge returns the destination as it now stands, with its hands,
        // instead of a copy loaded before the merge.
        return await LoadPlayerAsync(playerId, cancellationToken);
    }

    /// <summary>
    /// Loads both players with their hands: the first id is the source, the second the
    /// destination, as the merge command takes them. Throws PlayerNotFoundException for an unknown
    /// id.
    /// </summary>
    public async Task<(PlayerModel First, PlayerModel Second)> PreviewMergeAsync(int playerId1, int playerId2, CancellationToken cancellationToken)
    {
        // The loads run one after the other, so an unknown first id throws before the second
        // player is queried. For example, (7, 9) loads player 7 as the source and player 9 as the
        // destination.
        PlayerModel source = await LoadPlayerAsync(playerId1, cancellationToken);
        PlayerModel destination = await LoadPlayerAsync(playerId2, cancellationToken);
        return (source, destination);
    }

    /// <summary>
    /// Merges the source into the destination as the preview orders them, applying the per-field
    /// choices, and returns the destination as it is after the merge.
    /// </summary>
    public async Task<PlayerModel> MergePlayersByIdAsync(int playerId1, int playerId2, IReadOnlyDictionary<string, bool> fieldOverrides, CancellationToken cancellationToken)
    {
        (PlayerModel source, PlayerModel destination) = await PreviewMergeAsync(playerId1, playerId2, cancellationToken);
        // The ids come from the loaded players, so the merge runs only after both have been found.
        // fieldOverrides is passed through unchanged.
        await _database.MergePlayersAsync(source.Id, destination.Id, mergeFields: true, fieldOverrides, cancellationToken);
        // The destination is loaded again because the copy from the preview does not reflect the
        // merge.
        return await LoadPlayerAsync(destination.Id, cancellationToken);
    }

    public Task<IList<RatingPoint>> GetRatingHistoryAsync(int playerId, HandType handType, CancellationToken cancellationToken) =>
        _playerRepository.GetRatingHistoryAsync(playerId, handType, cancellationToken);

    public Task<IList<RatingPoint>> GetDashboardRatingHistoryAsync(int playerId, HandType handType, CancellationToken cancellationToken) =>
        _playerRepository.GetDashboardRatingHistoryAsync(playerId, handType, cancellationToken);

    public Task<RatingPoint> GetRatingRecordAsync(int playerId, HandType handType, CancellationToken cancellationToken) =>
        _playerRepository.GetRatingRecordAsync(playerId, handType, cancellationToken);

    public Task<bool> AddFcmTokenAsync(int playerId, string token, FcmPlatform platform, CancellationToken cancellationToken) =>
        _playerRepository.AddFcmTokenAsync(playerId, token, platform, cancellationToken);

    public Task RemoveFcmTokenAsync(int playerId, string token, CancellationToken cancellationToken) =>
        _playerRepository.RemoveFcmTokenAsync(playerId, token, cancellationToken);

    public Task<PlayerModel> SetPreferredLanguageAsync(int playerId, string languageCode, CancellationToken cancellationToken) =>
        _playerRepository.SetPreferredLanguageAsync(playerId, languageCode, cancellationToken);

    public Task<PlayerModel> SetMainHandAsync(int playerId, HandSide mainHand, CancellationToken cancellationToken) =>
        _playerRepository.SetMainHandAsync(playerId, mainHand, cancellationToken);

    /// <summary>
    /// Loads only the hands and leaves the other include flags at false. A null result from the
    /// repository becomes PlayerNotFoundException for that id, so a missing player 42 throws
    /// PlayerNotFoundException(42).
    /// </summary>
    private async Task<PlayerModel> LoadPlayerAsync(int playerId, CancellationToken cancellationToken) =>
        await _playerRepository.GetPlayerAsync(playerId, includeHands: true, cancellationToken: cancellationToken)
        ?? throw new PlayerNotFoundException(playerId);
}
