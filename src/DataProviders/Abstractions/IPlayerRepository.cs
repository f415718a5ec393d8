using ALDENO.API.Models;
using ALDENO.DataProviders.Models;
using ALDENO.PushNotifications;
using ALDENO.Types;
using ALDENO.Types.ApiResponses;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// CRUD for players and various player-related actions.
/// </summary>
public interface IPlayerRepository
{
    /// <summary>
    /// Out-of-band Telegram validation token in the database. Used when the player
    /// is going to provide his validation data through Telegram, not through the web site.
    /// </summary>
    /// <param name="playerId">Player id</param>
    Task AddTelegramTokenAsync(int playerId, Guid token);
    /// <summary>
    /// The include flags control which related data is loaded; leave them false when hands, chats
    /// or images aren't needed. Returns null when the player id is unknown.
    /// </summary>
    Task<PlayerModel?> GetPlayerAsync(int playerId, bool includeHands = false, bool includeChats = false, bool includeImages = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Persists a one-time deep-link login-exchange token for a player (base64url form of the ASP.NET
    /// Data Protection payload). Shared by the Telegram webhook straight-login path and the web auth
    /// confirm endpoint. Idempotent: returns silently when the player row disappeared between callers.
    /// </summary>
    Task AddLoginExchangeTokenAsync(int playerId, string token, DateTime expires, CancellationToken cancellationToken = default);

    /// <summary>
    /// Redeems a one-time deep-link login-exchange token: atomically clears the stored token, invalidates
    /// it (IsLoggedOut=true only when TokenValidationKey still matches), stamps LastLogin, and saves.
    /// Single round trip; a replay (token absent/expired/already used) simply finds no row and returns
    /// null. Used by TelegramController web-login (GET), the web front end.
    /// </summary>
    /// <remarks>
    /// HAZARD FOR AUDITORS: this is the ONLY place that sets <c>IsLoggedOut=true</c> server-side. Regular
    /// refresh-token logins clear that flag via the <c>OnPlayerIsLoggedOutChanged</c> trigger
    /// (<c>AppDbContext.Triggers.cs</c>) instead. Moving login invalidation here (or into a trigger) would
    /// logout every existing session on normal refresh logins.
    /// </remarks>
    Task<int?> RedeemLoginExchangeTokenAsync(string token, CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolves the out-of-band token stored by AddTelegramTokenAsync; returns null when no player
    /// holds it.
    /// </summary>
    Task<PlayerModel?> GetPlayerByTelegramTokenAsync(Guid token, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Returns the player's FCM push tokens, which are the targets for push delivery.
    /// </summary>
    Task<List<FcmToken>> GetFcmTokensAsync(PlayerModel player, CancellationToken cancellationToken = default);

    /// <summary>
    /// Marks the token inactive rather than deleting it, for example after push delivery rejects
    /// it.
    /// </summary>
    Task SetInactiveFcmTokenAsync(string token, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the player's profile avatar. A non-empty image name stores
    /// "{playerId}/{imageName}" and stamps <c>AvatarUpdatedAt</c> so the ALDENO.Web <c>&lt;avatar&gt;</c> element
    /// bypasses its long browser cache on the next load; an Empty name clears the value and the timestamp.
    /// This keeps the app (which owns the storage path) decoupled from the client's fixed images/<id>/<name> URL
    /// scheme. <c>telegramFileId</c> records the Telegram file id when the photo came from Telegram (cleared when
    /// the photo is cleared); null leaves it unchanged.
    /// </summary>
    Task SetAvatarImageAsync(PlayerModel player, Guid imageName, string? telegramFileId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Convenience overload that looks the player up by id first (no authenticated user object needed).
    /// A no-op if the player doesn't exist.
    /// </summary>
    Task SetAvatarImageAsync(int playerId, Guid imageName, string? telegramFileId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Decides whether a player's avatar needs to be refreshed from Telegram. Returns false when:
    /// the value equals the short-circuit sentinel (non-Telegram-managed player with no recorded fileId,
    /// see PlayerModel.NoFileId), or the fileId matches what we already have.
    /// </summary>
    Task<bool> ShouldUpdateAvatarAsync(int playerId, string? telegramFileId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Updates the player's <c>LastAvatarCheck</c> timestamp to now (UTC).
    /// </summary>
    Task UpdateLastAvatarCheckAsync(int playerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the player's <c>Location</c> (NetTopologySuite point, SRID 4326, EF
    /// default for <c>Point</c> — auto-transformed to managed geography on write).
    /// </summary>
    /// <returns>The updated player, or <c>null</c> when the player is missing.</returns>
    Task<PlayerModel?> UpdatePlayerLocationAsync(int playerId, NetTopologySuite.Geometries.Point location, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the player's closed-game history for one hand (oldest first) plus the before-game rating of their
    /// first game, for charting — all ranked direct games of the hand (confirmed only). The caller decides what
    /// the chart shows; opponent rating is deliberately absent.
    /// </summary>
    Task<IList<RatingPoint>> GetRatingHistoryAsync(int playerId, HandType handType, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Records (or refreshes) a notification target: each app/channel the player can be reached
    /// through gets its own row keyed by (PlayerId, Provider, DestinationId). FCM device tokens
    /// arrive with <see cref="ALDENO.PushNotifications.FcmToken"/>.
    /// </summary>
    Task<bool> AddFcmTokenAsync(int playerId, string token, FcmPlatform platform, CancellationToken cancellationToken);

    /// <summary>
    /// Revokes any notification target a player holds with the given FCM device token (the app's push
    /// unregistration). A single FCM token is never shared across players (Android token == Firebase
    /// installationId; iOS/web are per-device), so this revokes the token for every provider row that
    /// carries it, regardless of the recorded platform. No-op when no matching target exists — the token
    /// may only live as a Telegram chat destination.
    /// </summary>
    Task RemoveFcmTokenAsync(int playerId, string token, CancellationToken cancellationToken);

    /// <summary>
    /// Updates the player version info.
    /// </summary>
    /// <param name="userId">User id</param>
    /// <param name="version">Version number</param>
    /// <param name="cancellationToken"></param>
    /// <returns>The updated player, or <c>null</c> when the player is missing.</returns>
    Task<PlayerModel?> UpdateVersionInformationAsync(int userId, Version version, CancellationToken cancellationToken);

    /// <summary>
    /// Builds the player's at-rest (not closed/confirmed-game) rating point for one hand leg of the all-styles
    /// chart: rating/position straight from the hand's <c>HandRating*</c> properties (which the recalculator
    /// persists), the current games count (same definition as in-chat HandInfo — confirmed ranked direct games
    /// of the hand), and a reference date = the latest last-game-date across hand legs (UTC, falling back to now).
    /// </summary>
    Task<RatingPoint> GetRatingRecordAsync(int playerId, HandType handType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records (or refreshes and revives) the player's dashboard rating-history read: one (PlayerId, HandType) ->
    /// LastViewed row per hand leg of the all-styles chart, including legs not yet played. Idempotent and best-effort
    /// — re-applies cleanly after a tombstone wiped the player's rows, and a race with a concurrent first record is
    /// absorbed by the unique-index conflict.
    /// </summary>
    Task<IList<RatingPoint>> GetDashboardRatingHistoryAsync(int playerId, HandType handType, CancellationToken cancellationToken = default);
                     
    /// <summary>
    /// Looks up the account by email, not by id. The outcome is reported through
    /// AccountRemovalStatus instead of an exception.
    /// </summary>
    Task<AccountRemovalStatus> RequestRemoval(string email, string reason, CancellationToken cancellationToken);

    /// <summary>
    /// Sets the player's preferred app language (BCP-47 culture name, e.g. "en-US"/"uk-UA"/"de-DE"). Null clears
    /// the server-side preference (app falls back to local storage/device).
    /// </summary>
    Task<PlayerModel?> SetPreferredLanguageAsync(int playerId, string? languageCode, CancellationToken cancellationToken);

    /// <summary>
    /// Sets the player's handedness — which of his hands to default fresh hand-creation (Registration) to.
    /// </summary>
    Task<PlayerModel?> SetMainHandAsync(int playerId, HandSide mainHand, CancellationToken cancellationToken);
 }
