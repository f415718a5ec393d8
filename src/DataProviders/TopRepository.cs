/*
 * Builds ranked lists of hands and chats from the rating database for paged display. Public
 * overloads open a context, translate a Telegram chat id to the internal chat id when needed, and
 * hand off to private builders that share that context. The builders run filtering and ordering in
 * the database, then number every matching hand in memory, find where the target player's hands
 * stand, and cut out one page. The active top also works out each listed hand's rating change
 * since its earliest game in the period, and the chat top ranks chats by distance from the player
 * and by game counts.
 */
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using Microsoft.EntityFrameworkCore;
using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Models;
using ALDENO.Pagination;
using ALDENO.Types;
using ALDENO.Types.ApiResponses;

namespace ALDENO.DataProviders
{
    /// <summary>
    /// Every query here gets its context from GetContext in the base class and disposes it before
    /// returning.
    /// </summary>
    internal class TopRepository :  SqlServicesBase, ITopRepository
    {
        public TopRepository(ILoggerFactory loggerFactory, string connectionString, TimeProvider timeProvider)
            : base(loggerFactory, connectionString, timeProvider)
        { }
        
        /// <summary>
        /// Takes the internal chat id directly; a null chatId ranks hands across all chats.
        /// </summary>
        public async Task<TopFull> GetTopWithChatIdAsync(int? chatId, PageInfo pageInfo, PlayerModel? targetPlayer,
            bool includeNewbies = false, bool includeImages = false, 
            Point? location = null, double? distance = null, CancellationToken cancellationToken = default)
        {
            // The result is awaited inside the using scope, so the context stays open until the
            // query has finished.
            using var context = GetContext();

            return await GetTopAsync(context, chatId, pageInfo, targetPlayer, includeNewbies, includeImages, location, distance, cancellationToken);
        }
        
        public async Task<TopFull> GetTopAsync(long? telegramChatId, PageInfo pageInfo, PlayerModel? targetPlayer,
            bool includeNewbies = false, bool includeImages = false, 
            Point? location = null, double? distance = null, CancellationToken cancellationToken = default)
        {
            using var context = GetContext();
            
            var chatId = await GetChatIdByTelegramChatIdAsync(context, telegramChatId, cancellationToken);

            return await GetTopAsync(context, chatId, pageInfo, targetPlayer, includeNewbies, includeImages, location, distance, cancellationToken);
        }
        
        /// <summary>
        /// Returns null when telegramChatId is null or no chat has that Telegram id; callers pass
        /// that null on, so an unknown chat yields the top across all chats rather than an empty
        /// one.
        /// </summary>
        private static async Task<int?> GetChatIdByTelegramChatIdAsync(TTRatingDB context,
            long? telegramChatId, CancellationToken cancellationToken = default)
        {
            int? chatId = null;
            if (telegramChatId is not null)
            {
                chatId = (await context.Chats.FirstOrDefaultAsync(c => c.TelegramChatId == telegramChatId, cancellationToken))?.Id;
            }

            return chatId;
        }

        /// <summary>
        /// Ranks hands by rating and then by games played, numbering positions from 1 across the
        /// whole filtered set so positions stay the same from page to page.
        /// </summary>
        private static async Task<TopFull> GetTopAsync(TTRatingDB context, int? chatId, PageInfo pageInfo,
            PlayerModel? targetPlayer,
            bool includeNewbies = false, bool includeImages = false, 
            Point? location = null, double? distance = null, CancellationToken cancellationToken = default)
        {
            // The player is loaded for the names the top shows.
            IQueryable<HandModel> queryableHands = context.Hands.Include(h => h.Player);

            // Location and distance must come together; a hand passes if either the player's own
            // location or the last game location lies within the distance.
            if (location != null && distance != null)
            {
                queryableHands = queryableHands.Where(h =>
                    h.Player.Location != null && h.Player.Location.IsWithinDistance(location, distance.Value) ||
                    h.Player.LastGameLocation != null && h.Player.LastGameLocation.IsWithinDistance(location, distance.Value));
            }
            else if (location != null || distance != null)
            {
                throw new ArgumentException("Both location and distance should either specified or not specified.");
            }

            // With a chat given, a hand must have been side 1 or side 2 of a valuable game in that
            // chat. Hands without games, unrated hands unless newbies are asked for, and the
            // excluded kinds of players are dropped.
            queryableHands = queryableHands.Where(h =>
                ((chatId == null || context.Games
                     .Any(g => g.Chat != null && g.ChatId == chatId && g.IsValuable && g.PlayerHand1Id == h.Id))
                 || context.Games
                     .Any(g => g.Chat != null && g.ChatId == chatId && g.IsValuable && g.PlayerHand2Id == h.Id))
                &&
                (h.Games != 0)
                &&
                (includeNewbies || h.IsRated)
                && !h.Player.IsExternal // external players don't count
                && !h.Player.IsTournamentGuest // tournament guests don't count
            );

            if (includeImages)
            {
                queryableHands = queryableHands.Include(h => h.Player.Images);
            }
            // Every matching hand is loaded, not just one page, because the target player's
            // positions and the total count need the full ranking.
            var allHands = await queryableHands.OrderByDescending(h => h.Rating).ThenByDescending(h => h.Games)
                .ToListAsync(cancellationToken);
            
            // Index 0 becomes position 1; ties in rating and games keep whatever order the
            // database returned.
            var hands = allHands.Select((hand, index) => new
            {
                Position = (index + 1),
                Hand = hand
            }).ToList();
            
            // A player can own several hands, so several positions can come back; with no target
            // player the set is empty and so is the list.
            var targetIds = targetPlayer?.Hands.Select(p => p.Id).ToHashSet() ?? [];
            var positions = hands.Where(h => targetIds.Contains(h.Hand.Id)).Select(h => h.Position).ToList();

            // For example, StartIndex 20 and PageSize 10 give positions 21 to 30 keyed by
            // position, while TotalItems still counts every ranked hand.
            return new TopFull(hands
                    .Skip(pageInfo.StartIndex)
                    .Take(pageInfo.PageSize)
                    .ToDictionary(k => k.Position, v => v.Hand),
                positions, pageInfo with { TotalItems = hands.Count });
        }
        
        public async Task<TopActive> GetTopActiveWithChatIdAsync(int? chatId, int days, PageInfo pageInfo, PlayerModel? targetPlayer,
            bool includeNewbies = false, bool includeImages = false,
            CancellationToken cancellationToken = default)
        {
            using var context = GetContext();

            return await GetTopActiveAsync(context, chatId, days, pageInfo, targetPlayer, includeNewbies, includeImages, cancellationToken);
        }
        
        public async Task<TopActive> GetTopActiveAsync(long? telegramChatId, int days, PageInfo pageInfo, PlayerModel? targetPlayer,
            bool includeNewbies = false, bool includeImages = false,
            CancellationToken cancellationToken = default)
        {
            using var context = GetContext();
            
            var chatId = await GetChatIdByTelegramChatIdAsync(context, telegramChatId, cancellationToken);

            return await GetTopActiveAsync(context, chatId, days, pageInfo, targetPlayer, includeNewbies, includeImages, cancellationToken);
        }

        /// <summary>
        /// Ranks only hands that played a game confirmed after the cutoff, and pairs each listed
        /// hand with how far its rating moved since its earliest game in the period.
        /// </summary>
        private async Task<TopActive> GetTopActiveAsync(TTRatingDB context, int? chatId, int days, PageInfo pageInfo,
            PlayerModel? targetPlayer,
            bool includeNewbies, bool includeImages,
            CancellationToken cancellationToken = default)
        {
            // Games confirmed strictly after this moment, days back from _now, count as recent.
            var fromDate = _now() - TimeSpan.FromDays(days);

            // Each game gives two rows, one per side, with that side's rating at the start of the
            // game; sorting by ConfirmDate ascending puts each hand's earliest recent game first.
            var recentGameSides =
                (await context.Games
                    .Where(g => fromDate < g.ConfirmDate && (chatId == null || g.ChatId == chatId))
                    .Select(g => new
                    {
                        Id = g.PlayerHand1.Id, 
                        Rating = g.StartRatingPlayer1, 
                        ConfirmDate = g.ConfirmDate
                    })
                    .Concat(context.Games
                        .Where(g => fromDate < g.ConfirmDate && (chatId == null || g.ChatId == chatId))
                        .Select(g => new
                        {
                            Id = g.PlayerHand2.Id, 
                            Rating = g.StartRatingPlayer2, 
                            ConfirmDate = g.ConfirmDate
                        }))
                    .OrderBy(g => g.ConfirmDate)
                    .ToListAsync(cancellationToken));

            // Here a newbie is a hand with 30 or fewer games, not an unrated one; the same date
            // and chat filters as above apply, so each active hand has at least one row in
            // recentGameSides.
            var queryableHands =
                (from h in context.Hands
                    join g in context.Games on h.Id equals g.PlayerHand1Id
                    where (chatId == null || g.ChatId == chatId)
                          && h.Games != 0
                          && (includeNewbies || h.Games > 30)
                          && fromDate < g.ConfirmDate
                    select h)
                .Concat(
                    from h in context.Hands
                    join g in context.Games on h.Id equals g.PlayerHand2Id
                    where (chatId == null || g.ChatId == chatId)
                          && h.Games != 0
                          && (includeNewbies || h.Games > 30)
                          && fromDate < g.ConfirmDate
                    select h)
                .Where(h => !h.Player.IsExternal // external players don't count
                            && !h.Player.IsTournamentGuest); // tournament guests don't count

            // Distinct removes the repeats that arise when a hand played several recent games or
            // appears through both sides.
            var activeHandIdsQuery = queryableHands
                .Select(h => h.Id)
                .Distinct();
            
            
            // The hands are loaded again by id so that Include and ordering apply to unique rows.
            var query = context.Hands.Include(h => h.Player).Where(h => activeHandIdsQuery.Contains(h.Id));
            
            if (includeImages)
            {
                query = query.Include(h => h.Player.Images);
            }
            
            query = query.OrderByDescending(h => h.Rating).ThenByDescending(h => h.Games);
            
            var allHands = await query.ToListAsync(cancellationToken);
            
            var hands = allHands.Select((hand, index) => new
            {
                Position = (index + 1),
                Hand = hand
            }).ToList();
            
            var targetIds = targetPlayer?.Hands.Select(p => p.Id).ToHashSet() ?? [];
            var positions = hands.Where(h => targetIds.Contains(h.Hand.Id)).Select(h => h.Position).ToList();
            
            // Only the page's hands get a rating change, so the search over recentGameSides runs
            // at most PageSize times.
            var ratedByPosition = new Dictionary<int, (HandModel, int)>(pageInfo.PageSize);
            foreach (var item in hands.Skip(pageInfo.StartIndex).Take(pageInfo.PageSize))
            {
                // Because of the date ordering this is the rating before the earliest recent game;
                // a hand now at 1550 that started that game at 1500 is shown with +50.
                var rating = recentGameSides.First(g => g.Id == item.Hand.Id).Rating;
                ratedByPosition.Add(item.Position, (item.Hand, item.Hand.Rating - rating));
            }
            

            return new TopActive(ratedByPosition, positions, pageInfo with { TotalItems = hands.Count });
        }
        
        /// <summary>
        /// Lists accessible chats that have valuable games, nearest to the player first, then by
        /// the player's games there and by all games.
        /// </summary>
        public async Task<(List<TopChats> topChats, PageInfo pageInfo)> GetTopChatsAsync(PlayerModel player, PageInfo pageInfo)
        {
            using var context = GetContext();

            // The player's own location wins over the last game location; with no player or no
            // location every Distance is null.
            var playerLocation = player?.Location ?? player?.LastGameLocation;
            
            // Counts valuable games per chat, and how many of them the player took part in on
            // either side; without a player that count is 0.
            var gamesByChat = 
                    context.Games.Where(g => g.IsValuable).GroupBy(g => g.ChatId)
                        .Select(g => new
                            {
                                ChatId = g.Key, 
                                TotalGames = g.Count(), 
                                TotalPlayerGames = player != null ? g.Count(
                                    game => (game.PlayerHand1.PlayerId == player.Id )
                                        || (game.PlayerHand2.PlayerId == player.Id )) : 0
                            }
                    );

            // ChatId is cast to int? to match the nullable game key, so games without a chat join
            // no row.
            var gamesInChat = await 
                    context.Chats.Where(ch => !ch.IsInaccessible)
                    .Join(gamesByChat, 
                        ch => (int?)ch.Id,
                        g => g.ChatId, 
                        (ch, g) => new
                    {
                        ChatId = ch.Id, 
                        ChatName = ch.Name,
                        ChatLink = ch.ChatLink,
                        TotalPlayerGames = g.TotalPlayerGames, 
                        TotalGames = g.TotalGames, 
                        Distance = playerLocation != null ? (double?)playerLocation.Distance(ch.Location) : null
                    })
                    .AsNoTracking()
                    .Where(ch => ch.TotalGames > 0)
                    .OrderBy(c => c.Distance ?? Double.MaxValue)
                    .ThenByDescending(c => c.TotalPlayerGames)
                    .ThenByDescending(c => c.TotalGames)
                    .ToListAsync();
                    
            // Paging happens in memory after the full list is loaded, so TotalItems is the number
            // of all listed chats.
            return (gamesInChat
                        .Skip(pageInfo.StartIndex)
                        .Take(pageInfo.PageSize)
                        .Select(r => new TopChats(r.ChatId, r.ChatName, r.ChatLink, r.TotalPlayerGames, r.TotalGames, r.Distance))
                        .ToList(),
                pageInfo with { TotalItems = gamesInChat.Count });
        }
    }
}
