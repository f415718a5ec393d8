/*
 * Reads and writes player data through Entity Framework Core: player rows, avatar images,
 * push-notification tokens, one-time login and Telegram tokens, rating history and account-removal
 * requests. Most methods open their own context from GetContext and dispose it before returning,
 * so no tracked state carries over between calls and any entity handed back is detached.
 * Timestamps come from the base class's `_now()`, except the creation time of new FCM tokens,
 * which uses DateTime.UtcNow. Rating queries read games twice, once where the player's hand is
 * side 1 and once where it is side 2, then merge the results in memory. Both public
 * SetAvatarImageAsync overloads end in one private helper that updates or inserts the avatar row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using System.Collections.Concurrent;
using ALDENO.API.Models;
using ALDENO.DataProviders.Extensions;
using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;
using ALDENO.Extensions;
using ALDENO.DataProviders.Abstractions;
using ALDENO.PushNotifications;
using ALDENO.Types;
using ALDENO.Types.ApiResponses;

namespace ALDENO.DataProviders;

internal class PlayerRepository : SqlServicesBase, IPlayerRepository
{
    private readonly ILogger<PlayerRepository> _logger;

    /// <summary>
    /// The repository's logger is created from the same factory that is passed to the base class.
    /// </summary>
    public PlayerRepository(ILoggerFactory loggerFactory, string connectionString, TimeProvider timeProvider)
        : base(loggerFactory, connectionString, timeProvider)
    {
        _logger = loggerFactory.CreateLogger<PlayerRepository>();
    }

    /// <summary>
    /// Created marks the start of the five-minute window that GetPlayerByTelegramTokenAsync
    /// accepts; nothing here limits how many tokens a player may hold.
    /// </summary>
    public async Task AddTelegramTokenAsync(int playerId, Guid token)
    {
        using var context = GetContext();

        TelegramTokenModel t = new TelegramTokenModel()
        {
            PlayerId = playerId,
            Token = token,
            Created = _now()
        };

        await context.TelegramTokens.AddAsync(t);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// The optional includes add related collections. AsNoTrackingWithIdentityResolution leaves the
    /// result untracked while still giving one instance per entity inside the loaded graph. Returns
    /// null when no player has the id.
    /// </summary>
    public async Task<PlayerModel?> GetPlayerAsync(
        int playerId,
        bool includeHands = false,
        bool includeChats = false,
        bool includeImages = false,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();

        var player = context.Players.AsQueryable();

        if (includeHands)
        {
            player = player.Include(p => p.Hands);
        }

        if (includeChats)
        {
            // The chats flag loads both chat collections, PlayersChats and AdminChats.
            player = player.Include(p => p.PlayersChats)
                .Include(p => p.AdminChats);
        }

        if (includeImages)
        {
            player = player.Include(p => p.Images);
        }

        return await player.AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(p => p.Id == playerId, cancellationToken);
    }

    /// <summary>
    /// Every still-unused token of the player is stamped as used first, expired ones included, so
    /// the new token is the only open one this method leaves behind.
    /// </summary>
    public async Task AddLoginExchangeTokenAsync(int playerId, string token, DateTime expires,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();

        // ExecuteUpdateAsync runs as its own statement straight away, outside SaveChangesAsync. If
        // the insert below fails, the older tokens stay invalidated and no new token exists.
        await context.LoginExchangeTokens
            .Where(t => t.PlayerId == playerId && t.Used == null)
            .ExecuteUpdateAsync(s =>
                s.SetProperty(t => t.Used, _now()),
                cancellationToken);

        context.LoginExchangeTokens.Add(new LoginExchangeTokenModel
        {
            PlayerId = playerId,
            Token = token,
            Created = _now(),
            Expires = expires
        });

        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task<int?> RedeemLoginExchangeTokenAsync(string token, CancellationToken cancellationToken = default)
    {
        // The conditional update claims the token once: a concurrent caller whose update finds
        // Used already set gets 0 rows affected and returns null.
        using var context = GetContext();
        // One instant is used both for the expiry check and for the Used stamp.
        var now = _now();

        // Expiry is strict: a token whose Expires equals now is rejected. Only Id and PlayerId are
        // read, so no entity is tracked.
        var row = await context.LoginExchangeTokens
            .Where(t => t.Token == token && t.Used == null && t.Expires > now)
            .Select(t => new { t.Id, t.PlayerId })
            .FirstOrDefaultAsync(cancellationToken);

        if (row == null)
        {
            return null;
        }

        var updated = await context.LoginExchangeTokens
            .Where(t => t.Id == row.Id && t.Used == null)
            .ExecuteUpdateAsync(s => s.SetProperty(t => t.Used, now), cancellationToken);

        // Returns the player id only when this call's update changed exactly one row.
        return updated == 1 ? row.PlayerId : null;
    }

    public async Task<PlayerModel?> GetPlayerByTelegramTokenAsync(Guid token,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();

        // Example: at 12:05:00 the cutoff is 12:00:00, so a token created at exactly 12:00:00 is
        // already rejected. The token is not consumed, so it can be used again while it is inside
        // the window.
        var expiration = _now().AddMinutes(-5);

        // Repeating Include(t => t.Player) adds a separate ThenInclude branch each time. Only
        // PlayersChats is loaded here, not AdminChats.
        var telegramToken = await context.TelegramTokens
            .Include(t => t.Player)
                .ThenInclude(p => p.PlayersChats)
            .Include(t => t.Player)
                .ThenInclude(p => p.Hands)
            .Include(t => t.Player)
                .ThenInclude(p => p.Images)
            .FirstOrDefaultAsync(t => t.Token == token && t.Created > expiration, cancellationToken);

        return telegramToken?.Player;
    }

    public async Task<List<FcmToken>> GetFcmTokensAsync(PlayerModel player,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // EF Core translates the entity comparison t.Player == player into a key comparison. Only
        // active tokens are returned, and the list is empty when there are none.
        return await context.FcmTokens.Where(t => t.Player == player && t.IsInactive == false)
            .Select(t => new FcmToken(t.Token, t.Platform)).ToListAsync(cancellationToken);
    }

    public async Task SetInactiveFcmTokenAsync(string token, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Matches on the token string alone, across all players. Only the first matching row is
        // deactivated, and an unknown token does nothing.
        var fcmToken = await context.FcmTokens
            .FirstOrDefaultAsync(t => t.Token == token, cancellationToken);

        if (fcmToken is not null)
        {
            fcmToken.IsInactive = true;
            await context.SaveChangesAsync(cancellationToken);
        }
    }

    public async Task SetAvatarImageAsync(int playerId, Guid imageName, string? telegramFileId = null,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // This overload throws PlayerNotFoundException when the id is missing. The PlayerModel
        // overload below does no such check and uses only player.Id.
        var user = await context.Players.FirstOrDefaultAsync(p => p.Id == playerId, cancellationToken)
                   ?? throw new PlayerNotFoundException(playerId);

        await SetAvatarImageAsync(context, user, imageName, telegramFileId, cancellationToken);
    }

    public async Task SetAvatarImageAsync(PlayerModel player, Guid imageName, string? telegramFileId = null,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        await SetAvatarImageAsync(context, player, imageName, telegramFileId, cancellationToken);
    }

    /// <summary>
    /// Keeps one avatar per player by updating the first existing Avatar image rather than adding
    /// another. TelegramFileId is always overwritten, with null if that is what was passed.
    /// </summary>
    private async Task SetAvatarImageAsync(TTRatingDB context, PlayerModel player, Guid imageName,
        string? telegramFileId,
        CancellationToken cancellationToken)
    {
        var image = await context.Images.FirstOrDefaultAsync(i =>
            i.PlayerId == player.Id && i.Type == ImageType.Avatar, cancellationToken);

        if (image is not null)
        {
            image.Name = imageName.ToString();
            image.Updated = _now();
            image.TelegramFileId = telegramFileId;
        }
        else
        {
            image = new ImageModel
            {
                Name = imageName.ToString(),
                PlayerId = player.Id,
                Type = ImageType.Avatar,
                Updated = _now(),
                TelegramFileId = telegramFileId
            };
            await context.AddAsync(image, cancellationToken);
        }

        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task<bool> ShouldUpdateAvatarAsync(int playerId, string? telegramFileId,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var image = await context.Images.AsNoTracking().FirstOrDefaultAsync(i =>
            i.PlayerId == playerId && i.Type == ImageType.Avatar, cancellationToken);

        // Example: stored "A" and given "B" returns true; stored null and given null returns
        // false; stored null and given "A" returns true.
        return image is null || image.TelegramFileId != telegramFileId;
    }

    public async Task UpdateLastAvatarCheckAsync(int playerId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // A missing player is ignored here, whereas the other update methods throw
        // PlayerNotFoundException.
        var player = await context.Players.FindAsync([playerId], cancellationToken);
        if (player is not null)
        {
            player.LastAvatarCheck = _now();
            await context.SaveChangesAsync(cancellationToken);
        }
    }

    public async Task<PlayerModel> UpdatePlayerLocationAsync(int playerId, Point location,
        CancellationToken cancellationToken = default)
    {
        using TTRatingDB context = GetContext();
        var player = await context.Players.FindAsync([playerId], cancellationToken)
                     ?? throw new PlayerNotFoundException(playerId);

        // The returned player is detached once the context is disposed at the end of the method.
        player.Location = location;

        await context.SaveChangesAsync(cancellationToken);

        return player;
    }

    /// <summary>
    /// Each point is the player's rating after a game, computed as the start rating plus the delta
    /// for the side their hand played. Only games with IsValuable set are included.
    /// </summary>
    public async Task<IList<RatingPoint>> GetRatingHistoryAsync(int playerId, HandType handType,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();

        var hand1Rows = await context.Hands
            .Where(h => h.PlayerId == playerId && h.HandType == handType)
            .Join(context.Games,
                hand => hand.Id,
                game => game.PlayerHand1Id,
                (hand, game) => new { hand, game })
            .Where(pair => pair.game.IsValuable)
            .Select(g => new { g.game.Id, g.game.SubmitDate, g.game.IsQualifying, Rating = g.game.StartRatingPlayer1 + g.game.RatingDelta1 })
            .ToListAsync(cancellationToken);

        // If the player's hands sit on both sides of the same game, the side-1 row is kept and the
        // side-2 duplicate is dropped by game id.
        var hand1GameIds = hand1Rows.Select(g => g.Id).ToHashSet();

        var hand2Rows = await context.Hands
            .Where(h => h.PlayerId == playerId && h.HandType == handType)
            .Join(context.Games,
                hand => hand.Id,
                game => game.PlayerHand2Id,
                (hand, game) => new { hand, game })
            .Where(pair => pair.game.IsValuable)
            .Select(g => new { g.game.Id, g.game.SubmitDate, g.game.IsQualifying, Rating = g.game.StartRatingPlayer2 + g.game.RatingDelta2 })
            .ToListAsync(cancellationToken);

        // SkipWhile removes only the leading run of qualifying games in SubmitDate order. Example:
        // flags Q,Q,N,Q keep the last two games.
        return hand1Rows.Concat(hand2Rows.Where(g => !hand1GameIds.Contains(g.Id)))
            .OrderBy(r => r.SubmitDate)
            .SkipWhile(r => r.IsQualifying)
            .Select(r => new RatingPoint(r.SubmitDate, r.Rating))
            .ToList();
    }

    /// <summary>
    /// Same merge as GetRatingHistoryAsync, with two differences: each point is dated by
    /// ConfirmDate, falling back to SubmitDate when it is null, and qualifying games are kept.
    /// </summary>
    public async Task<IList<RatingPoint>> GetDashboardRatingHistoryAsync(int playerId, HandType handType,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();

        var hand1Rows = await context.Hands
            .Where(h => h.PlayerId == playerId && h.HandType == handType)
            .Join(context.Games,
                hand => hand.Id,
                game => game.PlayerHand1Id,
                (hand, game) => new { hand, game })
            .Where(pair => pair.game.IsValuable)
            .Select(g => new { g.game.Id, Date = g.game.ConfirmDate ?? g.game.SubmitDate, Rating = g.game.StartRatingPlayer1 + g.game.RatingDelta1 })
            .ToListAsync(cancellationToken);

        var hand1GameIds = hand1Rows.Select(g => g.Id).ToHashSet();

        var hand2Rows = await context.Hands
            .Where(h => h.PlayerId == playerId && h.HandType == handType)
            .Join(context.Games,
                hand => hand.Id,
                game => game.PlayerHand2Id,
                (hand, game) => new { hand, game })
            .Where(pair => pair.game.IsValuable)
            .Select(g => new { g.game.Id, Date = g.game.ConfirmDate ?? g.game.SubmitDate, Rating = g.game.StartRatingPlayer2 + g.game.RatingDelta2 })
            .ToListAsync(cancellationToken);

        // Sorting uses the chosen date, so a game submitted early but confirmed late is placed at
        // its confirmation time.
        return hand1Rows.Concat(hand2Rows.Where(g => !hand1GameIds.Contains(g.Id)))
            .OrderBy(r => r.Date)
            .Select(r => new RatingPoint(r.Date, r.Rating))
            .ToList();
    }

    /// <summary>
    /// Returns the highest post-game rating across both sides. It returns null when the player has
    /// no hand of this type or no valuable games.
    /// </summary>
    public async Task<RatingPoint?> GetRatingRecordAsync(int playerId, HandType handType,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();

        var handIds = await context.Hands
            .Where(h => h.PlayerId == playerId && h.HandType == handType)
            .Select(h => h.Id)
            .ToListAsync(cancellationToken);

        if (handIds.Count == 0)
        {
            return null;
        }

        // handIds.Contains becomes an IN list in SQL. Ties on rating go to the earliest
        // SubmitDate.
        var peakHand1 = await context.Games
            .Where(g => handIds.Contains(g.PlayerHand1Id) && g.IsValuable)
            .OrderByDescending(g => g.StartRatingPlayer1 + g.RatingDelta1)
            .ThenBy(g => g.SubmitDate)
            .Select(g => new RatingPoint(g.SubmitDate, g.StartRatingPlayer1 + g.RatingDelta1))
            .FirstOrDefaultAsync(cancellationToken);

        var peakHand2 = await context.Games
            .Where(g => handIds.Contains(g.PlayerHand2Id) && g.IsValuable)
            .OrderByDescending(g => g.StartRatingPlayer2 + g.RatingDelta2)
            .ThenBy(g => g.SubmitDate)
            .Select(g => new RatingPoint(g.SubmitDate, g.StartRatingPlayer2 + g.RatingDelta2))
            .FirstOrDefaultAsync(cancellationToken);

        // The same tie rule applies between the two sides. Example: side 1 gives 1500 on day 5 and
        // side 2 gives 1500 on day 2, so the day-2 point wins.
        return new[] { peakHand1, peakHand2 }
            .Where(p => p is not null)
            .OrderByDescending(p => p!.Rating)
            .ThenBy(p => p!.Date)
            .FirstOrDefault();
    }

    /// <summary>
    /// Returns false only when the player does not exist. Duplicates are checked only among this
    /// player's own tokens, so the same string held by another player is not detected.
    /// </summary>
    public async Task<bool> AddFcmTokenAsync(int playerId, string token, FcmPlatform platform,
        CancellationToken cancellationToken)
    {
        using var context = GetContext();
        var user = await context.Players.Include(p => p.FcmTokens)
            .FirstOrDefaultAsync(p => p.Id == playerId, cancellationToken);

        if (user is null)
        {
            return false;
        }

        var oldToken = user.FcmTokens.FirstOrDefault(t => t.Token == token);
        if (oldToken is not null)
        {
            // Passing Unknown never overwrites a platform that is already stored.
            if (platform != FcmPlatform.Unknown)
            {
                oldToken.Platform = platform; // upgrade unknown tokens to correct platform
            }

            if (oldToken.IsInactive)
            {
                oldToken.IsInactive = false;
                _logger.LogDebug("FCM token for player {playerId} was set to active.", playerId);
            }
            else
            {
                _logger.LogDebug("Player {playerId} already has this FCM token specified and active.", playerId);
            }

            // Saving runs on both branches; when nothing changed, EF Core sends no statements.
            await context.SaveChangesAsync(cancellationToken);
            return true;
        }

        var entry = new FcmTokenModel
        {
            Player = user,
            Token = token,
            Platform = platform,
            Created = DateTime.UtcNow
        };
        user.FcmTokens.Add(entry);
        await context.SaveChangesAsync(cancellationToken);

        return true;
    }

    /// <summary>
    /// Tokens are flagged inactive rather than deleted, and every match for this player and token
    /// is flagged. If nothing matches, no error is raised.
    /// </summary>
    public async Task RemoveFcmTokenAsync(int playerId, string token, CancellationToken cancellationToken)
    {
        using var context = GetContext();
        await context.FcmTokens
            .Where(t => t.Player.Id == playerId && t.Token == token)
            .ForEachAsync(t => t.IsInactive = true, cancellationToken);

        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task<PlayerModel> UpdateVersionInformationAsync(int userId, Version version,
        CancellationToken cancellationToken)
    {
        using var context = GetContext();
        var user = await context.Players.FindAsync([userId], cancellationToken)
                   ?? throw new PlayerNotFoundException(userId);

        // Version.ToString includes only the components that were set, so new Version(2, 1) is
        // stored as "2.1" and new Version(2, 1, 0) as "2.1.0".
        user.Version = version.ToString();
        await context.SaveChangesAsync(cancellationToken);

        return user;
    }

    public async Task<AccountRemovalStatus> RequestRemoval(
        string email,
        string? reason,
        CancellationToken cancellationToken)
    {
        // The checks run in order inside ExecuteInTransactionAsync. An email that already has a
        // removal request returns AlreadyRegistered even if no player with that email exists.
        return await ExecuteInTransactionAsync(async context =>
        {
            if (await context.AccountRemovals.AnyAsync(r => r.Email == email, cancellationToken))
            {
                return AccountRemovalStatus.AlreadyRegistered;
            }

            if (!await context.Players.AnyAsync(p => p.Email == email, cancellationToken))
            {
                return AccountRemovalStatus.AccountNotFound;
            }

            var removal = new AccountRemovalModel
            {
                Email = email,
                Reason = reason,
                Created = _now()
            };

            await context.AccountRemovals.AddAsync(removal, cancellationToken);
            await context.SaveChangesAsync(cancellationToken);

            return AccountRemovalStatus.Registered;
        }, System.Data.IsolationLevel.Unspecified, cancellationToken);
    }

    public async Task<PlayerModel> SetPreferredLanguageAsync(int playerId, string languageCode,
        CancellationToken cancellationToken)
    {
        using var context = GetContext();
        var user = await context.Players.FindAsync([playerId], cancellationToken)
                   ?? throw new PlayerNotFoundException(playerId);

        // The language code is stored exactly as given; no validation happens here.
        user.PreferredLanguageCode = languageCode;
        await context.SaveChangesAsync(cancellationToken);

        return user;
    }

    public async Task<PlayerModel> SetMainHandAsync(int playerId, HandSide mainHand,
        CancellationToken cancellationToken)
    {
        using TTRatingDB context = GetContext();
        var user = await context.Players.FindAsync([playerId], cancellationToken)
                   ?? throw new PlayerNotFoundException(playerId);

        // MainHandPolicy.Apply both decides whether to change the player and makes the change.
        // Saving happens only when it returns true, and the player is returned in either case.
        if (MainHandPolicy.Apply(user, mainHand))
        {
            await context.SaveChangesAsync(cancellationToken);
        }

        return user;
    }
}
