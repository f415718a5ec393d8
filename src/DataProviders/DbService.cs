using System.Linq.Expressions;
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using ALDENO.Configuration;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Pagination;
using ALDENO.Types;

namespace ALDENO.DataProviders;

/// <summary>
/// Represents a data service for providing SQL database functionality, including user management and rating operations.
/// </summary>
public class DbService : SqlServicesBase, IDbService
{
    private readonly ILogger<DbService> _logger;
    private AldenoConfiguration _configuration;

    public DbService(ILoggerFactory _loggerFactory, string _connectionString, AldenoConfiguration _aldenoConfiguration, TimeProvider _timeProvider)
        : base(_loggerFactory, _connectionString, _timeProvider)
    {
        _configuration = _aldenoConfiguration;
        _logger = _loggerFactory.CreateLogger<DbService>();
    }

    /// <summary>
    /// Imports the rating for a hand identified by its ID and optionally records the update by a specified player.
    /// If the rating import fails, the operation is rolled back.
    /// </summary>
    /// <param name="handId">The unique identifier of the hand to update.</param>
    /// <param name="newRating">The new rating value to assign to the hand.</param>
    /// <param name="newGames">Number of games played in the last tournament.</param>
    /// <param name="ratingSystem">PTTR or RTTF.</param>
    /// <param name="externalRating">Rating from PTTR or RTTF databases.</param>
    /// <param name="profileLink">Link to a profile in PTTR or RTTF database.</param>
    /// <param name="updatedBy">The player performing the update, if available; otherwise, null.</param>
    /// <returns>True if import is successful, otherwise False.</returns>
    public async Task<bool> ImportRatingAsync(int handId, int newRating, int newGames, string ratingSystem, int externalRating, string profileLink, PlayerModel? updatedBy = default)
    {
        using var context = GetContext();
        try
        {
            var hand = await context.Hands.FindAsync(handId);
            // Import is only allowed for a hand that is still unqualified and has no comment; any
            // other state is refused without changes.
            if (hand == null || !hand.IsNotQualified() || hand.Comment != null)
            {
                // Hand may be null here; the null-forgiving operator only silences the compiler.
                _logger.LogWarning("Unexpected attempt to update player hand {hand}", hand!);
                return false;
            }

            var import = new ImportModel
            {
                Hand = hand,
                Date = _now(),
                OldRating = hand.Rating,
                NewRating = newRating,
                OldGames = hand.Games,
                NewGames = newGames,
                RatingSystem = ratingSystem,
                ExternalRating = externalRating,
                ProfileLink = profileLink,
                ImportedById = updatedBy?.Id,
            };
            await context.Imports.AddAsync(import);
            hand.Rating = newRating;
            // Imported games are added to the existing count, whereas the rating is replaced.
            // Example: 3 games plus 10 imported gives 13.
            hand.Games += newGames;
            // The hand becomes qualified immediately with the configured Elo qualification points,
            // which also makes it eligible for the inactivity checks.
            hand.QualificationPoints = AldenoConfiguration.EloQualificationPoints;
            hand.IsRated = true;
            // The import record and the hand changes are saved in one call, so a failure leaves
            // neither in place.
            await context.SaveChangesAsync();
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, @"Unable to complete import operation.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Updates the comment of a hand entity identified by its unique ID.
    /// </summary>
    /// <param name="handId">The unique identifier of the hand to be updated.</param>
    /// <param name="comment">The new comment to be associated with the hand. Can be <c>null</c> to clear the existing comment.</param>
    public async Task UpdateRatingCommentAsync(int handId, string? comment)
    {
        using var context = GetContext();
        var hand = await context.Hands.FindAsync(handId);
        if (hand != null)
        {
            hand.Comment = comment;
        }

        // Save runs even when the hand is missing; nothing changes in that case.
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Retrieves the hand with the specified ID.
    /// </summary>
    /// <param name="handId">The unique identifier of the hand to be retrieved.</param>
    /// <param name="includeHands">Indicates whether to include all hands of the hand's player.</param>
    /// <returns>The hand with the specified ID.</returns>
    /// <exception cref="HandNotFoundException"/>
    public async Task<HandModel> GetHandAsync(int handId, bool includeHands = false)
    {
        using var context = GetContext();
        HandModel? hand;
        if (includeHands)
        {
            // No-tracking identity resolution shares one instance per player or hand across the
            // included graph without attaching it to the disposed context.
            hand = await context.Hands.Include(p => p.Player.Hands).AsNoTrackingWithIdentityResolution().FirstOrDefaultAsync(h => h.Id == handId);
        }
        else
        {
            // FindAsync can return an entity from a context that is disposed on return, so lazy
            // relations are not loaded.
            hand = await context.Hands.FindAsync(handId);
        }

        if (hand == null)
        {
            throw new HandNotFoundException(handId);
        }

        return hand!;
    }

    /// <summary>
    /// Updates the 'ReminderAttempts' count for a specified game.
    /// </summary>
    /// <param name="gameId">The unique identifier of the game whose reminder attempt count is to be updated.</param>
    /// <param name="reminderAttempts">The number of reminder attempts to set for the specified game.</param>
    /// <exception cref="ArgumentException">Thrown if the specified game ID does not correspond to an existing game in the database.</exception>
    /// <exception cref="DbUpdateException">Thrown if an error occurs while saving changes to the database.</exception>
    /// <exception cref="ObjectDisposedException">Thrown if the database context is disposed before the operation completes.</exception>
    public async Task UpdateReminderAttemptsAsync(int gameId, short reminderAttempts)
    {
        using var context = GetContext();
        var game = await context.Games.FindAsync(gameId) ?? throw new ArgumentException($"The game with id {gameId} was not found.", nameof(gameId));
        game.ReminderAttempts = reminderAttempts;
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Retrieves all player records from the database, including their related hands and chats.
    /// </summary>
    /// <remarks>
    /// The returned list contains all players, each with their associated hand and chat information.
    /// This call is not performance optimized.
    /// </remarks>
    /// <returns>A list of <see cref="PlayerModel"/> instances representing all players in the database. The list will be empty if no players are found.</returns>
    internal List<PlayerModel> GetPlayers()
    {
        using var context = GetContext();
        return context.Players.Include(p => p.Hands).Include(p => p.PlayersChats).ToList();
    }

    /// <summary>
    /// Assumes that Hands[0] is the relevant hand. Players without a Telegram id or without
    /// hands are skipped.
    /// </summary>
    internal Dictionary<long, int> GetRatingTable() => GetPlayers()
        .Where(p => p.TelegramUserId != null && p.Hands.Count > 0)
        .Select(p => new KeyValuePair<long, int>(p.TelegramUserId ?? 0, p.Hands[0].Rating))
        .ToDictionary(k => k.Key, v => v.Value);

    /// <summary>
    /// Gets or creates <see cref="PlayerModel"/> by specified telegram user name. For resolving purposes only.
    /// </summary>
    /// <exception cref="ArgumentException"/>
    public async Task<PlayerModel> GetOrCreateUserByTelegramUsernameAsync(string telegramUserName)
    {
        using var context = GetContext();
        return await GetOrCreateUserByTelegramUsernameAsync(context, telegramUserName);
    }

    /// <summary>
    /// Creates a <see cref="PlayerModel"/> for a participant entered at the admin panel without any Telegram data.
    /// </summary>
    /// <exception cref="ArgumentException"/>
    public async Task<PlayerModel> CreateGuestPlayerAsync(string name, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("'name' cannot be null or empty.", nameof(name));
        }

        using var context = GetContext();
        // Guests are excluded from Telegram resolution, search and inactivity checks elsewhere in
        // this class.
        var player = new PlayerModel { Name = name.Trim(), IsTournamentGuest = true };
        await context.Players.AddAsync(player, cancellationToken);
        await context.SaveChangesAsync(cancellationToken);
        return player;
    }

    private static async Task<PlayerModel> GetOrCreateUserByTelegramUsernameAsync(TTRatingDB context, string telegramUserName)
    {
        if (string.IsNullOrEmpty(telegramUserName))
        {
            throw new ArgumentException("'telegramUserName' cannot be null or empty.", nameof(telegramUserName));
        }

        // Uses an exact username match. The found player is not tracked, so the save afterwards
        // persists only a newly created player.
        var player = await context.Players.Include(p => p.Hands).AsNoTrackingWithIdentityResolution().FirstOrDefaultAsync(p => p.TelegramUsername == telegramUserName);
        if (player == null)
        {
            player = new PlayerModel { TelegramUsername = telegramUserName, };
            await context.Players.AddAsync(player);
        }

        // Inserts the new player so that its Id is assigned before callers create hands for it.
        await context.SaveChangesAsync();
        return player;
    }

    /// <summary>
    /// Gets or creates a <see cref="PlayerModel"/>, intended to be used for authorization and global tracking upon any interaction.
    /// </summary>
    public async Task<PlayerModel> GetOrCreateUserByTelegramIdAsync(long telegramId, string telegramUsername, string name, long? telegramChatId, string? languageCode, CancellationToken cancellationToken = default)
        => await ExecuteInTransactionAsync(context =>
                GetOrCreateUserByTelegramIdAsync(context, telegramId, telegramUsername, name, telegramChatId, languageCode, cancellationToken),
            System.Data.IsolationLevel.Serializable,
            cancellationToken);

    private async Task<PlayerModel> GetOrCreateUserByTelegramIdAsync(TTRatingDB context, long telegramId, string telegramUsername, string name, long? telegramChatId, string? languageCode, CancellationToken cancellationToken = default)
    {
        // Look up the player by Telegram id, or an orphan player by Telegram username.
        var player = await context.Players
            .Include(p => p.Hands)
            .Include(p => p.PlayersChats).ThenInclude(pc => pc.Chat)
            .Include(p => p.Images)
            .Where(p => !p.IsExternal && !p.IsTournamentGuest)
            .FirstOrDefaultAsync(p => p.TelegramUserId == telegramId
                                      || (telegramUsername != null && p.TelegramUserId == null
                                          && p.TelegramUsername == telegramUsername),
                                 cancellationToken);

        if (player != null) // this is an orphan or it has been created by the bot
        {
            // A username-only match that already owns an email login belongs to someone else who
            // reused the handle, so a new player is created instead of taking over that account.
            if (player.TelegramUserId == null && (player.IsEmailVerified || player.Password != null))
            {
                player = null; // it's a different player
            }
        }

        if (player == null)
        {
            player = new PlayerModel
            {
                TelegramUserId = telegramId,
            };
            await context.Players.AddAsync(player, cancellationToken);
        }

        // remove duplicated Players by nickname (since it's an orphan)
        await RemoveDuplicatedPlayersAsync(context, telegramUsername, player, cancellationToken);

        // free up name duplicates
        await EmptyDuplicatedUsernamesAsync(telegramUsername, context, telegramId);

        // last steps
        player.TelegramUsername = telegramUsername;
        player.TelegramUserId = telegramId;
        player.Name = name;
        // A non-negative chat id means a private chat with the bot, which proves the user can
        // receive private messages. A negative id is a group chat, whose membership activity is
        // tracked instead.
        if (telegramChatId is >= 0)
        {
            player.IsPMAllowed = true;
        }
        else if (telegramChatId != default)
        {
            var membership = player.PlayersChats.FirstOrDefault(ch => ch.Chat.TelegramChatId == telegramChatId);
            if (membership != null)
            {
                membership.LastActivity = DateTime.UtcNow;
            }
            else
            {
                var chat = await context.Chats.FirstOrDefaultAsync(ch => ch.TelegramChatId == telegramChatId!, cancellationToken);
                if (chat != null)
                {
                    player.PlayersChats.Add(new PlayersChatsModel
                    {
                        Player = player,
                        Chat = chat,
                        LastActivity = DateTime.UtcNow,
                    });
                }
                else
                {
                    // Group chats are never created here; an unregistered group is only logged.
                    _logger.LogWarning("Unknown chat detected for user {player}: {chatId}", player, telegramChatId);
                }
            }
        }

        // A null language code keeps the stored value rather than clearing it.
        if (languageCode != null)
        {
            player.TelegramLanguageCode = languageCode;
        }
        await context.SaveChangesAsync(cancellationToken);
        return player;
    }


    /// <summary>
    /// Finds or creates a player hand in the database and returns it.
    /// </summary>
    /// <param name="telegramId">Telegram user identifier.</param>
    /// <param name="telegramUsername">Telegram user nickname.</param>
    /// <param name="name">Player's full name.</param>
    /// <param name="telegramChatId">Telegram chat identifier the interaction came from.</param>
    /// <param name="languageCode">Language code (en, de, etc).</param>
    /// <param name="handType">Hand type (main, doubles, tournament etc).</param>
    /// <param name="cancellationToken">A token to cancel the task.</param>
    public async Task<HandModel> GetOrCreatePlayerHandAsync(long telegramId, string telegramUsername, string name, long telegramChatId, string? languageCode, HandType handType, CancellationToken cancellationToken = default)
        => await ExecuteInTransactionAsync(async context =>
        {
            var player = await GetOrCreateUserByTelegramIdAsync(context, telegramId, telegramUsername, name, telegramChatId, languageCode, cancellationToken);
            return await GetOrCreatePlayerHandAsync(context, player.Id, handType, cancellationToken);
        }, System.Data.IsolationLevel.Serializable, cancellationToken);

    /// <summary>
    /// Finds or creates a player hand in the database and returns it.
    /// </summary>
    public async Task<HandModel> GetOrCreatePlayerHandAsync(int playerId, HandType handType, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await GetOrCreatePlayerHandAsync(context, playerId, handType, cancellationToken);
    }

    /// <summary>
    /// Finds or creates a player hand in the database and returns it.
    /// </summary>
    /// <param name="telegramUsername">Player's telegram username.</param>
    /// <param name="handType">Hand type (main, doubles, tournament, etc).</param>
    /// <param name="cancellationToken">A token to cancel the task.</param>
    public async Task<HandModel> GetOrCreatePlayerHandAsync(string telegramUsername, HandType handType, CancellationToken cancellationToken = default)
        => await ExecuteInTransactionAsync(async context =>
        {
            var player = await GetOrCreateUserByTelegramUsernameAsync(context, telegramUsername);
            return await GetOrCreatePlayerHandAsync(context, player.Id, handType, cancellationToken);
        }, System.Data.IsolationLevel.Unspecified, cancellationToken);

    /// <summary>
    /// Clears the Telegram username of every non-external, non-guest <see cref="PlayerModel"/> with the specified Telegram username,
    /// except the player with <param name="telegramId">telegramId</param>.
    /// </summary>
    /// <param name="telegramUsername">Telegram username, w/o at sign.</param>
    /// <param name="context">Database context</param>
    /// <param name="telegramId">Known player identifier.</param>
    private static async Task EmptyDuplicatedUsernamesAsync(string telegramUsername, TTRatingDB context, long telegramId)
    {
        // A blank username is skipped so that players without a username are never mass-updated.
        if (!string.IsNullOrWhiteSpace(telegramUsername))
        {
            await context.Players
                .Where(p => p.TelegramUserId != telegramId && p.TelegramUsername == telegramUsername && !p.IsExternal && !p.IsTournamentGuest)
                .ForEachAsync(p => p.TelegramUsername = null);
            await context.SaveChangesAsync();
        }
    }

    private async Task RemoveDuplicatedPlayersAsync(TTRatingDB context, string? telegramUsername, PlayerModel player, CancellationToken cancellationToken = default)
    {
        // Without a username no orphans can be identified, so nothing is merged.
        if (telegramUsername == null)
        {
            return;
        }

        var duplicates = await context.Players
            .Include(p => p.Hands)
            .Where(p => p.Id != player.Id && p.TelegramUserId == null && p.TelegramUsername == telegramUsername && !p.IsExternal && !p.IsTournamentGuest && !p.IsEmailVerified && p.Password == null)
            .ToListAsync(cancellationToken);
        // Orphans with completed games carry rating history, and merging them silently would lose
        // or distort it, so the whole operation aborts instead.
        if (duplicates.Any(p => p.Hands.Any(h => h.Games != 0)))
        {
            throw new InvalidOperationException($"Unable to remove duplicates for {player}: candidates for removing should not have any completed games (potential database inconsistency).");
        }

        await ReplacePlayersAsync(context, duplicates, player, cancellationToken);
    }

    /// <summary>
    /// Merges one player into another, and removes the source player account.
    /// </summary>
    /// <param name="mergeFields">
    /// When <c>false</c> the destination player's existing field values take priority (legacy behaviour).
    /// When <c>true</c> non-null fields from the source player are used to fill blanks on the destination,
    /// unless a field override is set in <paramref name="fieldOverrides"/>.
    /// </param>
    /// <param name="fieldOverrides">
    /// Per-field override map. Key = property name, value = <c>true</c> means the source player's value
    /// always wins over the destination player's value for that field, <c>false</c> means the destination always wins.
    /// Fields not present in the map are filled from the source only where the destination is empty.
    /// </param>
    public async Task MergePlayersAsync(int sourcePlayerId, int destinationPlayerId, bool mergeFields = false, IReadOnlyDictionary<string, bool>? fieldOverrides = null, CancellationToken cancellationToken = default)
        => await ExecuteInTransactionAsync(async context =>
        {
            var sourcePlayer = await context.Players.Include(p => p.Hands).FirstOrDefaultAsync(p => p.Id == sourcePlayerId, cancellationToken);
            if (sourcePlayer == null)
            {
                throw new PlayerNotFoundException(sourcePlayerId);
            }

            var destinationPlayer = await context.Players.Include(p => p.Hands).FirstOrDefaultAsync(p => p.Id == destinationPlayerId, cancellationToken);
            if (destinationPlayer == null)
            {
                throw new PlayerNotFoundException(destinationPlayerId);
            }

            // Related data is moved before the field merge so that the source's hands and links
            // are already on the destination when it is saved. This step runs even when
            // mergeFields is false.
            await ReplacePlayersAsync(context, [sourcePlayer], destinationPlayer, cancellationToken);

            if (mergeFields)
            {
                fieldOverrides ??= new Dictionary<string, bool>();
                // An entry set to true forces the source value. An entry set to false forces the
                // destination value, because the ContainsKey checks below then skip the
                // fill-from-source fallback.
                bool Override(string field) => fieldOverrides.TryGetValue(field, out var v) && v;

                // String / scalar optional fields — source wins only when override is set OR destination is empty
                if (Override(nameof(PlayerModel.TelegramUserId)))  destinationPlayer.TelegramUserId  = sourcePlayer.TelegramUserId;
                else if (!fieldOverrides.ContainsKey(nameof(PlayerModel.TelegramUserId)) && destinationPlayer.TelegramUserId  is null)  destinationPlayer.TelegramUserId  = sourcePlayer.TelegramUserId;

                if (Override(nameof(PlayerModel.TelegramUsername))) destinationPlayer.TelegramUsername = sourcePlayer.TelegramUsername;
                else if (!fieldOverrides.ContainsKey(nameof(PlayerModel.TelegramUsername)) && destinationPlayer.TelegramUsername is null) destinationPlayer.TelegramUsername = sourcePlayer.TelegramUsername;

                if (Override(nameof(PlayerModel.Name)))            destinationPlayer.Name            = sourcePlayer.Name;
                else if (!fieldOverrides.ContainsKey(nameof(PlayerModel.Name)) && destinationPlayer.Name is null) destinationPlayer.Name = sourcePlayer.Name;

                if (Override(nameof(PlayerModel.CustomName)))      destinationPlayer.CustomName      = sourcePlayer.CustomName;
                else if (!fieldOverrides.ContainsKey(nameof(PlayerModel.CustomName)) && destinationPlayer.CustomName is null) destinationPlayer.CustomName = sourcePlayer.CustomName;

                // Language codes have an implicit fallback: always copy from source if destination is null
                destinationPlayer.TelegramLanguageCode ??= sourcePlayer.TelegramLanguageCode;
                destinationPlayer.PreferredLanguageCode ??= sourcePlayer.PreferredLanguageCode;

                // Boolean flags: non-default source value is applied first. However, if the corresponding field is empty, it is treated as the lack of data.
                destinationPlayer.IsPMAllowed    = sourcePlayer.IsPMAllowed    || destinationPlayer.IsPMAllowed;
                if (Override(nameof(PlayerModel.RttfUserId)))   destinationPlayer.RttfUserId   = sourcePlayer.RttfUserId;
                else if (!fieldOverrides.ContainsKey(nameof(PlayerModel.RttfUserId)) && destinationPlayer.RttfUserId is null)   destinationPlayer.RttfUserId   = sourcePlayer.RttfUserId;

                destinationPlayer.RttfUsername   ??= sourcePlayer.RttfUsername;
                destinationPlayer.UseRttfName    = sourcePlayer.UseRttfName    || destinationPlayer.UseRttfName;
                // Confirmation counts only if the confirming side actually has an RTTF id; a stale
                // flag without an id is ignored.
                destinationPlayer.IsRttfProfileConfirmed = sourcePlayer.RttfUserId is not null && sourcePlayer.IsRttfProfileConfirmed 
                    || destinationPlayer.RttfUserId is not null && destinationPlayer.IsRttfProfileConfirmed;
                // Restrictive flags are AND-ed so that the merged player stays external or a guest
                // only when both accounts were.
                destinationPlayer.IsExternal     = sourcePlayer.IsExternal     && destinationPlayer.IsExternal;
                destinationPlayer.IsTournamentGuest = sourcePlayer.IsTournamentGuest && destinationPlayer.IsTournamentGuest;
                destinationPlayer.Location      ??= sourcePlayer.Location;
                destinationPlayer.LastGameLocation ??= sourcePlayer.LastGameLocation;
                destinationPlayer.LastTokenDate ??= sourcePlayer.LastTokenDate;
                // Email/password are a verified-pair feature: the verified account owns both fields.
                // An explicit override entry decides the winner; otherwise an already-verified source wins.
                // Otherwise: prefer the source's non-null values if destination is not yet verified;
                // leave destination untouched only when it IS verified.
                if (fieldOverrides.ContainsKey(nameof(PlayerModel.Email)))
                {
                    var overrideWins = Override(nameof(PlayerModel.Email));
                    var winner = overrideWins ? sourcePlayer : destinationPlayer;
                    destinationPlayer.Email = winner.Email;
                    destinationPlayer.Password = winner.Password;
                    destinationPlayer.IsEmailVerified = winner.IsEmailVerified;
                }
                else if (sourcePlayer.IsEmailVerified)
                {
                    // Source carries a verified email — adopt it unconditionally.
                    destinationPlayer.Email = sourcePlayer.Email;
                    destinationPlayer.Password = sourcePlayer.Password;
                    destinationPlayer.IsEmailVerified = true;
                }
                else if (!destinationPlayer.IsEmailVerified)
                {
                    // Neither is verified — prefer the source's values where present.
                    destinationPlayer.Email = sourcePlayer.Email ?? destinationPlayer.Email;
                    destinationPlayer.Password = sourcePlayer.Password ?? destinationPlayer.Password;
                    destinationPlayer.IsEmailVerified = false;
                }
                // else: destination IS verified and source is not — keep destination unchanged.
            }
            await context.SaveChangesAsync(cancellationToken);
        }, System.Data.IsolationLevel.Serializable, cancellationToken);

    /// <summary>
    /// Updates the telegram id  for the player entity by its telegram name.
    /// </summary>
    public async Task<PlayerModel?> UpdateTelegramUserIdAsync(string telegramUsername, long? telegramUserId, string name, string languageCode)
    {
        using var context = GetContext();
        // Takes the first player with this username; EmptyDuplicatedUsernamesAsync keeps regular
        // players unique, but external or guest players may share the username.
        var player = await context.Players.FirstOrDefaultAsync(p => p.TelegramUsername == telegramUsername);
        if (player != null)
        {
            // Passing null for the Telegram id detaches the account from Telegram.
            player.TelegramUserId = telegramUserId;
            player.Name = name;
            player.TelegramLanguageCode = languageCode;
            await context.SaveChangesAsync();
        }

        return player;
    }

    /// <summary>
    /// Updates the 'IsPMAllowed' status.
    /// </summary>
    public async Task UpdatePMAllowedStatusAsync(long telegramUserId, bool isPMAllowed)
    {
        using var context = GetContext();
        var player = await context.Players.FirstOrDefaultAsync(p => p.TelegramUserId == telegramUserId);
        if (player != null)
        {
            player.IsPMAllowed = isPMAllowed;
            await context.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Searches for players by Name.
    /// </summary>
    /// <param name="pattern">The search query used for MATCH AGAINST in BOOLEAN MODE.</param>
    /// <param name="pageInfo">Current page.</param>
    /// <param name="includeEmptyPlayers">When false (default), players with no hands are excluded.
    /// Pass true for admin use cases where every registered account must be visible regardless of hand count.</param>
    /// <param name="rawQuery">The raw, unsanitized search query. When provided (non-empty), the trimmed query and its
    /// <see cref="Helper.TransliterationVariants">transliterated variants</see> rank the results before all other criteria:
    /// <c>0</c> for an exact CustomName/Name/RttfUsername/TelegramUsername match, <c>1</c> for a prefix match, <c>2</c> otherwise.
    /// When <c>null</c> or empty all results share the same rank.</param>
    public async Task<(List<SearchPlayerResults>, PageInfo)> SearchByName(string pattern, PageInfo pageInfo, bool includeChats = false, bool includeImages = false, bool includeEmptyPlayers = false, Point? searchFrom = null, IEnumerable<int>? excludedPlayerIds = null, string? rawQuery = null, CancellationToken cancellationToken = default)
    {
        // Materialized once so the Contains check can be translated into an SQL IN list.
        var excludedIds = (excludedPlayerIds ?? Array.Empty<int>()).ToList();
        using var context = GetContext();
        int precision = _configuration.GeoSearchPrecisionInMeters;
        var includePattern = !string.IsNullOrWhiteSpace(pattern);

        // Exact-rank is active whenever a raw query is supplied; 0 = exact match, 1 = prefix match, 2 = other.
        var normalizedRawQuery = rawQuery?.Trim();
        // Exact ranking needs both a full-text pattern and a non-blank raw query; otherwise every
        // row gets rank 2 and the order falls back to relevance.
        var useExactRank = includePattern && !string.IsNullOrEmpty(normalizedRawQuery);
        var exactVariants = useExactRank
            ? new[] { normalizedRawQuery! }.Concat(Helper.TransliterationVariants(normalizedRawQuery!)).ToList()
            : new List<string>();
        // LIKE wildcards in the user's text are escaped so that "%" or "_" in a name match
        // literally and only the trailing "%" acts as a prefix wildcard.
        var prefixVariants = exactVariants.Select(v => EscapeLike(v) + "%").ToList();

        var baseQuery = context.Players
            .Where(p => p.Name != null)
            .Include(p => p.Hands)
            .AsNoTrackingWithIdentityResolution();

        IQueryable<PlayerModel> query =
            baseQuery.Where(p => !p.IsExternal && !p.IsTournamentGuest && !excludedIds.Contains(p.Id));
        if (includePattern)
        {
            // The MATCH column set must stay identical to the one used for the relevance score
            // below, and MySQL requires a FULLTEXT index covering exactly these columns. A row matched
            // only through a lowered ('<') variant has a negative relevance, so any non-zero one is kept.
            query = query.Where(p =>
                EF.Functions.Match(
                    new[]
                    {
                        p.CustomName,
                        p.Name,
                        p.TelegramUsername,
                        p.RttfUsername
                    },
                    pattern!,
                    Microsoft.EntityFrameworkCore.MySqlMatchSearchMode.Boolean) != 0);
        }

        if (includeChats)
        {
            query = query.Include(p => p.PlayersChats).AsSingleQuery();
        }

        if (includeImages)
        {
            query = query.Include(p => p.Images);
        }

        // Hide Players that exist only as duplicate containers (no hands).
        // Skipped when the caller explicitly needs to see every registered account, e.g. for admin merging.
        if (!includeEmptyPlayers)
        {
            // Players without hands exist only as duplicate containers, so they are hidden unless
            // the caller asks to see every account.
            query = query.Where(p => p.Hands.Count > 0);
        }

        // The total is counted before ranking and paging so that the page info reflects every
        // match rather than only the returned slice.
        var totalItems = await query.CountAsync(cancellationToken);

        // Exact-rank example: a raw query "ivan" with a transliterated variant gives exact
        // variants such as "ivan" plus its variants, and prefix patterns such as "ivan%". A player
        // named "Ivan" gets rank 0, "Ivanov" gets rank 1, and a player matched only through
        // full-text gets rank 2.
        var ranked = query.Select(p => new
            {
                Player = p,
                SearchMatch = includePattern ? EF.Functions.Match(new[] { p.CustomName, p.Name, p.TelegramUsername, p.RttfUsername }, pattern!, Microsoft.EntityFrameworkCore.MySqlMatchSearchMode.Boolean) : 0d,
                ExactRank = !useExactRank
                    ? 2
                    : exactVariants.Contains(p.CustomName!)
                      || exactVariants.Contains(p.Name!)
                      || exactVariants.Contains(p.RttfUsername!)
                      || exactVariants.Contains(p.TelegramUsername!)
                        ? 0
                        : prefixVariants.Any(v => EF.Functions.Like(p.CustomName, v))
                          || prefixVariants.Any(v => EF.Functions.Like(p.Name, v))
                          || prefixVariants.Any(v => EF.Functions.Like(p.RttfUsername, v))
                          || prefixVariants.Any(v => EF.Functions.Like(p.TelegramUsername, v))
                            ? 1
                            : 2
            })
            .Select(x =>
                new
                {
                    x.Player,
                    x.SearchMatch,
                    x.ExactRank,
                    Distance = (int)(searchFrom == null
                        ? int.MaxValue
                        : (x.Player.Location ?? x.Player.LastGameLocation) != null
                            ? searchFrom.Distance((x.Player.Location ?? x.Player.LastGameLocation)!)
                            : int.MaxValue) / precision
                });

        // With a pattern, exact or prefix rank comes first, then full-text relevance, then
        // proximity. Without a pattern every relevance score is zero, so the order is by distance
        // alone. The final Id ordering keeps paging stable across calls.
        var ordered = includePattern
            ? ranked.OrderBy(x => x.ExactRank)
                .ThenByDescending(x => x.SearchMatch)
                .ThenBy(x => x.Distance)
                .ThenBy(x => x.Player.Id)
            : ranked.OrderBy(x => x.Distance)
                .ThenBy(x => x.Player.Id);

        var results = await ordered
            .Select(x => new SearchPlayerResults(
                x.Player,
                x.Distance >= int.MaxValue / precision ? (int?)null : x.Distance * precision))
            .Skip(pageInfo.StartIndex)
            .Take(pageInfo.PageSize)
            .ToListAsync(cancellationToken);

        pageInfo.TotalItems = totalItems;
        return (results, pageInfo);
    }

    private static string EscapeLike(string value)
        => value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");

    /// <summary>
    /// Examines all user accounts, and returns the main and weak hands that satisfy all following conditions:
    /// - have more qualification points than the inactivity threshold (configuration)
    /// - don't have any played games or imports for the specified period of time.
    /// </summary>
    /// <param name="inactiveDays">Days when players was inactive</param>
    /// <param name="cancellationToken">A token to cancel the task.</param>
    public async Task<List<HandModel>> GetInactivePlayersAsync(int inactiveDays, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await GetInactivePlayersQuery(context, inactiveDays).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Examines all user accounts, and returns the main and weak hands that satisfy the following conditions:
    /// - has not received a notification about inactivity
    /// - have more qualification points than the inactivity threshold (configuration)
    /// - don't have any played games or imports for the specified period of time.
    /// </summary>
    /// <param name="inactiveNotificationsDays">Days when players was inactive to send notifications</param>
    /// <param name="cancellationToken">A token to cancel the task.</param>
    public async Task<List<HandModel>> GetInactivePlayersWithoutNotificationsAsync(int inactiveNotificationsDays, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await GetInactivePlayersQuery(context, inactiveNotificationsDays).Where(h => !h.IsInactiveNotificationSent).ToListAsync(cancellationToken);
    }

    private IQueryable<HandModel> GetInactivePlayersQuery(TTRatingDB context, int inactiveDays)
    {
        var fromDate = _now() - TimeSpan.FromDays(inactiveDays);
        // A hand is inactive if it is a qualified main or weak hand with no valuable game on
        // either side, and no import, since fromDate. Example: with 30 days on the 31st, a game
        // submitted on the 2nd still counts as inactive.
        return context.Hands.Include(h => h.Player).Where(h => h.QualificationPoints > _configuration.InactiveQualificationPoints && !h.Player.IsExternal && !h.Player.IsTournamentGuest
            && (h.HandType == HandType.Main || h.HandType == HandType.Weak)
            && !context.Games.Any(g => g.IsValuable && g.SubmitDate > fromDate && g.PlayerHand1Id == h.Id)
            && !context.Games.Any(g => g.IsValuable && g.SubmitDate > fromDate && g.PlayerHand2Id == h.Id))
            .Where(h => h.Import == null || h.Import.Date < fromDate); // no import within the inactivity period
    }

    public async Task UpdateQualificationPointsAsync(int handId, int qualificationPoints)
    {
        using var context = GetContext();
        var hand = await context.Hands.FindAsync(handId);
        // The hand id is assumed to exist; a missing hand throws a NullReferenceException.
        hand!.QualificationPoints = qualificationPoints;
        await context.SaveChangesAsync();
    }

    /// <inheritdoc />
    public async Task SetInactiveNotification(int handId)
    {
        using var context = GetContext();
        var hand = await context.Hands.FindAsync(handId);
        hand!.IsInactiveNotificationSent = true;
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Logs the exception details into the database.
    /// </summary>
    /// <param name="log">Exception log with all the data fields.</param>
    /// <param name="cancellationToken">A token to cancel the operation.</param>
    public async Task SaveExceptionLogAsync(ExceptionLogModel log, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        await context.ExceptionLogs.AddAsync(log, cancellationToken);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task WriteSecurityAuditAsync(int playerId, SecurityAuditEvent auditEvent, string? oldValue, string? newValue,
        string? ipAddress, string? userAgent, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        context.SecurityAuditLogs.Add(new SecurityAuditLogModel
        {
            PlayerId = playerId,
            Event = auditEvent,
            OldValue = oldValue,
            NewValue = newValue,
            IpAddress = ipAddress,
            UserAgent = userAgent,
            CreatedAt = _now(),
        });
        await context.SaveChangesAsync(cancellationToken);
    }
}
