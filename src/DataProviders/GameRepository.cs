/*
 * Stores games and keeps each hand's rating, game count and qualification points in step with the
 * games that carry a rating. A game is registered unrated. Player confirmations only flip flags,
 * and the rating is written later through ConfirmAndUpdateRatingAsync inside a transaction.
 * Re-rating, score changes and reverts first take the stored deltas back off the hands with
 * UndoRating, then apply new ones or mark the game discarded. Whether a game carries a rating is
 * read from IsValuable, which every rating change and rated read filters on. Methods that write
 * return a fresh untracked copy read back by GetGameAsync.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ALDENO.Configuration;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Pagination;
using ALDENO.Types;

namespace ALDENO.DataProviders;

/// <summary>
/// Games: registration, confirmation with the rating write, discard, revert and the history reads.
/// Each method opens and disposes its own context, so returned games are detached; they come with
/// both hands, their players and the chat.
/// </summary>
internal class GameRepository(ILoggerFactory loggerFactory, string connectionString, AldenoConfiguration configuration, TimeProvider timeProvider)
    : SqlServicesBase(loggerFactory, connectionString, timeProvider), IGameRepository
{
    /// <summary>
    /// Rated games a week between two players more than 400 points apart in which the higher one
    /// may still gain rating.
    /// </summary>
    internal const int Max400GamesFrequencyAllowedPerWeek = 1;

    /// <summary>
    /// Most points a hand may score within the ValidateGamesLimitAsync window.
    /// </summary>
    internal const int MaxScorePerWindow = 50;

    /// <summary>
    /// How far back the confirmation inbox looks when no window is given.
    /// </summary>
    private static readonly TimeSpan UnconfirmedInboxWindow = TimeSpan.FromDays(90);

    /// <summary>
    /// Used only to log successful reverts.
    /// </summary>
    private readonly ILogger<GameRepository> _logger = loggerFactory.CreateLogger<GameRepository>();

    /// <summary>
    /// With images, AsSplitQuery loads each image collection in a separate SQL query. This avoids
    /// one join that would repeat every game row once per image.
    /// </summary>
    private static IQueryable<GameModel> GamesWithPlayers(TTRatingDB context, bool includeImages = false)
    {
        var games = context.Games
            .Include(g => g.PlayerHand1).ThenInclude(h => h.Player)
            .Include(g => g.PlayerHand2).ThenInclude(h => h.Player)
            .Include(g => g.Chat);
        return includeImages
            ? games
                .Include(g => g.PlayerHand1).ThenInclude(h => h.Player).ThenInclude(p => p.Images)
                .Include(g => g.PlayerHand2).ThenInclude(h => h.Player).ThenInclude(p => p.Images)
                .AsSplitQuery()
            : games;
    }

    /// <summary>
    /// Direct games: neither from a native nor from an external tournament.
    /// </summary>
    private static IQueryable<GameModel> Direct(IQueryable<GameModel> games)
        => games.Where(g => g.TournamentId == null && g.ExternalTournamentId == null);

    /// <summary>
    /// Matches the pair in either order: hands 5 and 9 match a game stored as 5 vs 9 and one stored
    /// as 9 vs 5.
    /// </summary>
    private static IQueryable<GameModel> ForBoth(IQueryable<GameModel> games, int hand1Id, int hand2Id)
        => games.Where(g => (g.PlayerHand1Id == hand1Id && g.PlayerHand2Id == hand2Id)
                            || (g.PlayerHand1Id == hand2Id && g.PlayerHand2Id == hand1Id));

    /// <summary>
    /// One side must be this exact hand, while the other side may be any hand of the player. Counts
    /// and pages built on it therefore span all of that player's hands.
    /// </summary>
    private static IQueryable<GameModel> ForHandAndPlayer(IQueryable<GameModel> games, int handId, int playerId)
        => games.Where(g => (g.PlayerHand1Id == handId && g.PlayerHand2.PlayerId == playerId)
                            || (g.PlayerHand2Id == handId && g.PlayerHand1.PlayerId == playerId));

    /// <summary>
    /// Writes a rated game onto its hands: each rating becomes the start rating plus the delta, and
    /// each hand counts one more game and one more qualification point. A member's hand starts from
    /// its stored rating, so games rated from earlier copies of it all count; an external hand
    /// starts from the rating given, the tournament's.
    /// </summary>
    private static void ApplyRating(GameModel game, int rating1, int rating2, int ratingDelta1, int ratingDelta2,
        bool isQualifyingMultiplierApplied)
    {
        rating1 = game.PlayerHand1.Player.IsExternal ? rating1 : game.PlayerHand1.Rating;
        rating2 = game.PlayerHand2.Player.IsExternal ? rating2 : game.PlayerHand2.Rating;
        // Taken before CountGame adds this game's points, so it reflects both hands as they stood
        // before this game.
        game.IsQualifying = game.PlayerHand1.IsNotQualified() || game.PlayerHand2.IsNotQualified();
        game.StartRatingPlayer1 = rating1;
        game.StartRatingPlayer2 = rating2;
        game.RatingDelta1 = ratingDelta1;
        game.RatingDelta2 = ratingDelta2;
        game.IsQualifyingMultiplierApplied = isQualifyingMultiplierApplied;
        // For example, a member hand stored at 1500 with delta +12 gets start rating 1500 and ends
        // at 1512. An external hand given 1400 with delta -8 ends at 1392.
        game.PlayerHand1.Rating = rating1 + ratingDelta1;
        game.PlayerHand2.Rating = rating2 + ratingDelta2;
        CountGame(game.PlayerHand1, 1);
        CountGame(game.PlayerHand2, 1);
    }

    /// <summary>
    /// Takes a rated game back off its hands, the reverse of ApplyRating.
    /// </summary>
    private static void UndoRating(GameModel game)
    {
        // Uses the deltas stored on the game, so it must run before ApplyRating overwrites them.
        // For example, 1512 with a stored delta of +12 goes back to 1500. The start ratings,
        // deltas and IsQualifying stay on the game until the next ApplyRating.
        game.PlayerHand1.Rating -= game.RatingDelta1;
        game.PlayerHand2.Rating -= game.RatingDelta2;
        CountGame(game.PlayerHand1, -1);
        CountGame(game.PlayerHand2, -1);
    }

    /// <summary>
    /// A hand that reaches the qualification points becomes rated and stays so.
    /// </summary>
    private static void CountGame(HandModel hand, int step)
    {
        // Both counters are floored at zero. A hand at zero games stays at zero on a -1 step, so
        // an undo followed by an apply leaves it at one.
        hand.Games = Math.Max(0, hand.Games + step);
        hand.QualificationPoints = Math.Max(0, hand.QualificationPoints + step);
        hand.IsRated |= !hand.IsNotQualified();
    }

    /// <summary>
    /// Links the chat, topic and message only when ids are given and the chat id is non-zero.
    /// Otherwise none of the three is written. The game is then read back on a fresh context so
    /// that the caller gets both hands, their players and the chat.
    /// </summary>
    private async Task<GameModel> RegisterGameAsync(GameModel game, TelegramIds? confirmationIds)
    {
        using var context = GetContext();
        if (confirmationIds is { } ids && ids.ChatId != 0)
        {
            // The cast to int? makes a missing chat row give a null ChatId instead of 0.
            game.ChatId = await context.Chats
                .Where(c => c.TelegramChatId == ids.ChatId)
                .Select(c => (int?)c.Id)
                .FirstOrDefaultAsync();
            game.TelegramTopicId = ids.TopicId;
            game.TelegramMessageId = ids.MessageId;
        }

        // Only the hand ids are written: the hands passed in stay detached.
        game.SubmitDate = _now();
        context.Games.Add(game);
        await context.SaveChangesAsync();
        return (await GetGameAsync(game.Id))!;
    }

    /// <summary>
    /// Only side one is preset as confirmed. The rating is written later by
    /// ConfirmTournamentGameAndUpdateRatingAsync, which sets both flags. The start ratings stored
    /// here are a snapshot that ApplyRating replaces.
    /// </summary>
    public Task<GameModel> RegisterExternalTournamentGameAsync(HandModel hand1, HandModel hand2, decimal score1, decimal score2,
        TelegramIds confirmationIds, int externalTournamentId)
    {
        return RegisterGameAsync(new GameModel
        {
            PlayerHand1Id = hand1.Id,
            PlayerHand2Id = hand2.Id,
            Score1 = score1,
            Score2 = score2,
            StartRatingPlayer1 = hand1.Rating,
            StartRatingPlayer2 = hand2.Rating,
            IsConfirmed1 = true,
            ExternalTournamentId = externalTournamentId
        }, confirmationIds);
    }

    /// <summary>
    /// IsConfirmed2 is not set here. GetTournamentGamesWithoutRatingAsync finds native tournament
    /// games still waiting for a rating by that flag.
    /// </summary>
    public Task<GameModel> RegisterTournamentGameAsync(HandModel hand1, HandModel hand2, decimal score1, decimal score2,
        TelegramIds confirmationIds, int tournamentId)
    {
        return RegisterGameAsync(new GameModel
        {
            PlayerHand1Id = hand1.Id,
            PlayerHand2Id = hand2.Id,
            Score1 = score1,
            Score2 = score2,
            StartRatingPlayer1 = hand1.Rating,
            StartRatingPlayer2 = hand2.Rating,
            IsConfirmed1 = true,
            TournamentId = tournamentId
        }, confirmationIds);
    }

    /// <summary>
    /// The two player message ids are kept on the game alongside the optional group confirmation
    /// ids.
    /// </summary>
    public Task<GameModel> RegisterNewUnconfirmedGameAsync(HandModel hand1, HandModel hand2, decimal score1, decimal score2,
        bool isConfirmed1, bool isConfirmed2, TelegramIds? confirmationIds = null, int? player1MessageId = null,
        int? player2MessageId = null)
    {
        return RegisterGameAsync(new GameModel
        {
            PlayerHand1Id = hand1.Id,
            PlayerHand2Id = hand2.Id,
            Score1 = score1,
            Score2 = score2,
            StartRatingPlayer1 = hand1.Rating,
            StartRatingPlayer2 = hand2.Rating,
            IsConfirmed1 = isConfirmed1,
            IsConfirmed2 = isConfirmed2,
            Player1MessageId = player1MessageId,
            Player2MessageId = player2MessageId
        }, confirmationIds);
    }

    /// <summary>
    /// Returns null when the game is missing, already discarded, or the player plays on neither
    /// side. Only the player's own side is flagged, and |= never clears a flag set earlier. No
    /// rating is written here. The using block ends before the read-back, so the save is finished
    /// first.
    /// </summary>
    public async Task<GameModel?> ConfirmGameAsync(int gameId, int playerId)
    {
        using (var context = GetContext())
        {
            var game = await context.Games
                .Include(g => g.PlayerHand1)
                .Include(g => g.PlayerHand2)
                .FirstOrDefaultAsync(g => g.Id == gameId && g.DiscardedById == null
                    && (g.PlayerHand1.PlayerId == playerId || g.PlayerHand2.PlayerId == playerId));
            if (game == null)
            {
                return null;
            }

            if (game.IsExpired(configuration))
            {
                throw new Exceptions.GameExpiredException(game);
            }

            game.IsConfirmed1 |= game.PlayerHand1.PlayerId == playerId;
            game.IsConfirmed2 |= game.PlayerHand2.PlayerId == playerId;
            await context.SaveChangesAsync();
        }

        return await GetGameAsync(gameId);
    }

    public Task<GameModel> ConfirmAndUpdateRatingAsync(int gameId, int playerId, int rating1, int rating2,
        int ratingDelta1, int ratingDelta2, bool isQualifyingMultiplierApplied)
    {
        // byPlayer true makes the shared method refuse a game that is already confirmed or has
        // expired.
        return ConfirmAndUpdateRatingAsync(gameId, rating1, rating2, ratingDelta1, ratingDelta2, isQualifyingMultiplierApplied, byPlayer: true);
    }

    /// <summary>
    /// Tournament and imported games are not confirmed by a player: they are not refused when
    /// expired, and the rating recovery and the recalculation hand them in already confirmed.
    /// </summary>
    public Task<GameModel> ConfirmTournamentGameAndUpdateRatingAsync(int gameId, int playerId, int rating1, int rating2,
        int ratingDelta1, int ratingDelta2, bool isQualifyingMultiplierApplied)
    {
        return ConfirmAndUpdateRatingAsync(gameId, rating1, rating2, ratingDelta1, ratingDelta2, isQualifyingMultiplierApplied, byPlayer: false);
    }

    /// <summary>
    /// Inside one transaction: an unknown id throws GameNotFoundException, then the player checks
    /// run, any earlier rating is undone, and the new one is applied and saved. The game is read
    /// back only after the transaction.
    /// </summary>
    private async Task<GameModel> ConfirmAndUpdateRatingAsync(int gameId, int rating1, int rating2,
        int ratingDelta1, int ratingDelta2, bool isQualifyingMultiplierApplied, bool byPlayer)
    {
        await ExecuteInTransactionAsync(async context =>
        {
            var game = await context.Games
                .Include(g => g.PlayerHand1).ThenInclude(h => h.Player)
                .Include(g => g.PlayerHand2).ThenInclude(h => h.Player)
                .FirstOrDefaultAsync(g => g.Id == gameId) ?? throw new Exceptions.GameNotFoundException(gameId);
            if (byPlayer && game.IsConfirmed())
            {
                throw new Exceptions.GameAlreadyConfirmedException(game);
            }

            if (byPlayer && game.IsExpired(configuration))
            {
                throw new Exceptions.GameExpiredException(game);
            }

            // A game that already carries a rating has it taken off the hands before the new one,
            // so that no game is counted twice.
            if (game.IsValuable)
            {
                UndoRating(game);
            }

            game.IsConfirmed1 = true;
            game.IsConfirmed2 = true;
            // Keeps the first confirmation time. A re-rated game therefore keeps its place in
            // histories ordered by ConfirmDate, falling back to SubmitDate.
            game.ConfirmDate ??= _now();
            ApplyRating(game, rating1, rating2, ratingDelta1, ratingDelta2, isQualifyingMultiplierApplied);
            await context.SaveChangesAsync();
        });

        return (await GetGameAsync(gameId))!;
    }

    public Task<GameModel> UpdateGameRatingAsync(TelegramIds confirmationIds, int rating1, int rating2, int ratingDelta1, int ratingDelta2)
    {
        return UpdateGameRatingAsync(context => context.Games.With(confirmationIds), rating1, rating2, ratingDelta1, ratingDelta2);
    }

    public Task<GameModel> UpdateGameRatingAsync(int gameId, int rating1, int rating2, int ratingDelta1, int ratingDelta2)
    {
        return UpdateGameRatingAsync(context => context.Games.Where(g => g.Id == gameId), rating1, rating2, ratingDelta1, ratingDelta2);
    }

    /// <summary>
    /// Throws GameNotFoundException with no id when the lookup is empty, and
    /// GameConfirmationException when the game has no rating. The game's existing qualifying
    /// multiplier flag is kept. The id comes out of the transaction because the game may have been
    /// found by Telegram ids.
    /// </summary>
    private async Task<GameModel> UpdateGameRatingAsync(Func<TTRatingDB, IQueryable<GameModel>> find, int rating1, int rating2,
        int ratingDelta1, int ratingDelta2)
    {
        var gameId = await ExecuteInTransactionAsync(async context =>
        {
            var game = await find(context)
                .Include(g => g.PlayerHand1).ThenInclude(h => h.Player)
                .Include(g => g.PlayerHand2).ThenInclude(h => h.Player)
                .FirstOrDefaultAsync() ?? throw new Exceptions.GameNotFoundException();
            if (!game.IsValuable)
            {
                throw new Exceptions.GameConfirmationException($"Game {game} is not rated.");
            }

            // The earlier rating is taken off the hands before the new one is written.
            UndoRating(game);
            // For example, a member hand at 1512 after an earlier +12 drops to 1500. The passed
            // rating is ignored for it, and a new +8 leaves 1508. Game counts go -1 then +1, so
            // they are unchanged unless floored at zero.
            ApplyRating(game, rating1, rating2, ratingDelta1, ratingDelta2, game.IsQualifyingMultiplierApplied);
            await context.SaveChangesAsync();
            return game.Id;
        });

        return (await GetGameAsync(gameId))!;
    }

    /// <summary>
    /// Returns null when the game is missing or has no rating. recompute runs on the same context
    /// inside the transaction, after the undo and the score change.
    /// </summary>
    public async Task<GameModel?> ReRateGameAsync(int gameId, decimal newScore1, decimal newScore2,
        Func<TTRatingDB, GameModel, Task<(int RatingDelta1, int RatingDelta2, bool IsQualifyingMultiplierApplied)>> recompute)
    {
        var found = await ExecuteInTransactionAsync(async context =>
        {
            var game = await context.Games
                .Include(g => g.PlayerHand1).ThenInclude(h => h.Player)
                .Include(g => g.PlayerHand2).ThenInclude(h => h.Player)
                .FirstOrDefaultAsync(g => g.Id == gameId);
            if (game == null || !game.IsValuable)
            {
                return false;
            }

            // The hands go back to their state before this game, so the recomputation starts from
            // the same ratings as the first one did.
            UndoRating(game);
            game.Score1 = newScore1;
            game.Score2 = newScore2;
            // recompute sees the tracked game with its new scores and the hands already rolled
            // back.
            var (ratingDelta1, ratingDelta2, isQualifyingMultiplierApplied) = await recompute(context, game);
            // The hands' rolled-back ratings are passed in as start ratings, so external hands
            // also restart from their stored rating.
            ApplyRating(game, game.PlayerHand1.Rating, game.PlayerHand2.Rating, ratingDelta1, ratingDelta2, isQualifyingMultiplierApplied);
            await context.SaveChangesAsync();
            return true;
        });

        return found ? await GetGameAsync(gameId) : null;
    }

    /// <summary>
    /// No rating is touched, because a game confirmed by both players is never matched. Returns
    /// null when the game is missing, already discarded or confirmed by both.
    /// </summary>
    public async Task<GameModel?> DiscardGameAsync(int gameId, int playerId)
    {
        using (var context = GetContext())
        {
            // Only a game not yet confirmed by both players is discarded.
            var game = await context.Games.FirstOrDefaultAsync(g => g.Id == gameId && g.DiscardedById == null
                && !(g.IsConfirmed1 && g.IsConfirmed2));
            if (game == null)
            {
                return null;
            }

            game.DiscardedById = playerId;
            await context.SaveChangesAsync();
        }

        return await GetGameAsync(gameId);
    }

    public Task<GameModel?> DiscardTournamentGameAsync(int gameId, int playerId)
    {
        // A tournament game is rated as soon as it is recorded, so discarding it takes its rating
        // back.
        return RevertGameAsync(gameId, playerId);
    }

    public async Task<GameModel?> RevertGameAsync(int gameId, int playerId)
    {
        var reverted = await ExecuteInTransactionAsync(async context =>
        {
            var game = await context.Games
                .Include(g => g.PlayerHand1)
                .Include(g => g.PlayerHand2)
                .FirstOrDefaultAsync(g => g.Id == gameId);
            // Only a rated game is reverted: confirmed by both and not discarded yet.
            if (game == null || !game.IsValuable)
            {
                return false;
            }

            UndoRating(game);
            // Setting the discarder in the same save as the undo means a repeated revert finds no
            // rating to take back.
            game.DiscardedById = playerId;
            await context.SaveChangesAsync();
            return true;
        });

        if (!reverted)
        {
            return null;
        }

        _logger.LogInformation("Game {GameId} has been reverted by player {PlayerId}.", gameId, playerId);
        return await GetGameAsync(gameId);
    }

    /// <summary>
    /// Returns null when no game matches the ids at all, and an empty list when games matched but
    /// none carried a rating. Each game is reverted in its own transaction, so a failure partway
    /// leaves the earlier ones reverted.
    /// </summary>
    public async Task<List<GameModel>?> RevertGamesAsync(TelegramIds confirmationIds, int playerId)
    {
        var games = await GetAllGamesAsync(confirmationIds);
        if (games.Count == 0)
        {
            return null;
        }

        var reverted = new List<GameModel>();
        foreach (var game in games)
        {
            if (await RevertGameAsync(game.Id, playerId) is { } result)
            {
                reverted.Add(result);
            }
        }

        return reverted;
    }

    /// <summary>
    /// Without a message id there is nothing to match, so no query runs. When several games share
    /// the ids, the lowest Id wins.
    /// </summary>
    public async Task<GameModel?> GetGameAsync(TelegramIds confirmationIds)
    {
        if (confirmationIds.MessageId == null)
        {
            return null;
        }

        using var context = GetContext();
        return await GamesWithPlayers(context).AsNoTracking().With(confirmationIds).OrderBy(g => g.Id).FirstOrDefaultAsync();
    }

    public async Task<GameModel?> GetGameAsync(int gameId)
    {
        using var context = GetContext();
        return await GamesWithPlayers(context).AsNoTracking().FirstOrDefaultAsync(g => g.Id == gameId);
    }

    public async Task<List<GameModel>> GetAllGamesAsync(TelegramIds confirmationIds)
    {
        using var context = GetContext();
        return await GamesWithPlayers(context).AsNoTracking().With(confirmationIds).OrderBy(g => g.Id).ToListAsync();
    }

    /// <summary>
    /// Writes the total into the caller's pageInfo, then reads one page, newest first by
    /// ConfirmDate falling back to SubmitDate, with Id breaking ties. Tournament and imported games
    /// are included. The count query skips the includes because it needs no related rows.
    /// </summary>
    public async Task<(List<GameModel> games, ImportModel? import)> GetLatestGamesAsync(int handId, PageInfo pageInfo,
        bool includeImages = true, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var games = context.Games.Where(g => g.IsValuable && (g.PlayerHand1Id == handId || g.PlayerHand2Id == handId));
        pageInfo.TotalItems = await games.CountAsync(cancellationToken);
        var page = await GamesWithPlayers(context, includeImages).AsNoTracking()
            .Where(g => g.IsValuable && (g.PlayerHand1Id == handId || g.PlayerHand2Id == handId))
            .OrderByDescending(g => g.ConfirmDate ?? g.SubmitDate).ThenByDescending(g => g.Id)
            .Skip(pageInfo.StartIndex)
            .Take(pageInfo.PageSize)
            .ToListAsync(cancellationToken);
        // The hand's import record, if any, comes back beside the page.
        var import = await context.Imports.AsNoTracking().FirstOrDefaultAsync(i => i.HandId == handId, cancellationToken);
        return (page, import);
    }

    /// <summary>
    /// Rated games between the two hands in either order, submitted no later than untilDate, newest
    /// first, capped at limit, 100 by default.
    /// </summary>
    public async Task<List<GameModel>> GetGamesForBothAsync(int hand1Id, int hand2Id, DateTime untilDate, int limit = 100)
    {
        using var context = GetContext();
        return await ForBoth(GamesWithPlayers(context).AsNoTracking(), hand1Id, hand2Id)
            .Where(g => g.IsValuable && g.SubmitDate <= untilDate)
            .OrderByDescending(g => g.SubmitDate).ThenByDescending(g => g.Id)
            .Take(limit)
            .ToListAsync();
    }

    /// <summary>
    /// Only direct games are counted and paged. The total comes from the same filters as the page,
    /// so the two agree.
    /// </summary>
    public async Task<List<GameModel>> GetGamesForBothAsync(int hand1Id, PlayerModel player2, PageInfo pageInfo,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        pageInfo.TotalItems = await GetGamesCountForBothAsync(context, hand1Id, player2.Id, cancellationToken);
        return await ForHandAndPlayer(Direct(GamesWithPlayers(context).AsNoTracking()), hand1Id, player2.Id)
            .Where(g => g.IsValuable)
            .OrderByDescending(g => g.ConfirmDate ?? g.SubmitDate).ThenByDescending(g => g.Id)
            .Skip(pageInfo.StartIndex)
            .Take(pageInfo.PageSize)
            .ToListAsync(cancellationToken);
    }

    public async Task<int> GetGamesCountForBothAsync(int hand1Id, PlayerModel player2)
    {
        using var context = GetContext();
        return await GetGamesCountForBothAsync(context, hand1Id, player2.Id, default);
    }

    private static Task<int> GetGamesCountForBothAsync(TTRatingDB context, int handId, int playerId, CancellationToken cancellationToken)
        => ForHandAndPlayer(Direct(context.Games), handId, playerId).CountAsync(g => g.IsValuable, cancellationToken);

    /// <summary>
    /// Keys are player1's hand ids. For example, hand 3 as first side twice and as second side
    /// once, plus hand 4 as first side once, gives {3: 3, 4: 1}. Hands with no games against
    /// player2 are absent.
    /// </summary>
    public async Task<Dictionary<int, int>> GetGamesCountForBothByHandAsync(PlayerModel player1, PlayerModel player2,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var games = Direct(context.Games).Where(g => g.IsValuable);
        var asFirst = await games
            .Where(g => g.PlayerHand1.PlayerId == player1.Id && g.PlayerHand2.PlayerId == player2.Id)
            .GroupBy(g => g.PlayerHand1Id)
            .Select(grp => new { HandId = grp.Key, Count = grp.Count() })
            .ToListAsync(cancellationToken);
        var asSecond = await games
            .Where(g => g.PlayerHand2.PlayerId == player1.Id && g.PlayerHand1.PlayerId == player2.Id)
            .GroupBy(g => g.PlayerHand2Id)
            .Select(grp => new { HandId = grp.Key, Count = grp.Count() })
            .ToListAsync(cancellationToken);
        return asFirst.Concat(asSecond)
            .GroupBy(x => x.HandId)
            .ToDictionary(grp => grp.Key, grp => grp.Sum(x => x.Count));
    }

    public async Task<List<GameModel>> GetAllConfirmedGamesAsync()
    {
        using var context = GetContext();
        return await GamesWithPlayers(context).AsNoTracking().Where(g => g.IsValuable).OrderBy(g => g.Id).ToListAsync();
    }

    /// <summary>
    /// A zero span puts the cutoff at now, so every pending game qualifies. The default attempt
    /// limit filters out practically nothing. With one day and 3, only games submitted at least a
    /// day ago with fewer than 3 reminders are returned, oldest first.
    /// </summary>
    public async Task<List<GameModel>> GetAllUnconfirmedGamesAsync(TimeSpan acceptableTimeSpan = default, short reminderAttempts = short.MaxValue)
    {
        using var context = GetContext();
        var submittedBefore = _now() - acceptableTimeSpan;
        return await GamesWithPlayers(context).AsNoTracking()
            .Where(g => !(g.IsConfirmed1 && g.IsConfirmed2) && g.DiscardedById == null
                && g.SubmitDate <= submittedBefore && g.ReminderAttempts < reminderAttempts)
            .OrderBy(g => g.SubmitDate)
            .ToListAsync();
    }

    public async Task<List<GameModel>> GetUnconfirmedGamesAsync(int playerId, TimeSpan noOlderThan = default,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // A zero span or anything over 90 days becomes 90 days: 7 days stays 7, and 200 becomes
        // 90. A negative span is kept and moves the bound past now, so no game matches.
        var window = noOlderThan == default || noOlderThan > UnconfirmedInboxWindow ? UnconfirmedInboxWindow : noOlderThan;
        var submittedAfter = _now() - window;
        return await GamesWithPlayers(context).AsNoTracking()
            .Where(g => !(g.IsConfirmed1 && g.IsConfirmed2) && g.DiscardedById == null && g.SubmitDate >= submittedAfter
                && (g.PlayerHand1.PlayerId == playerId || g.PlayerHand2.PlayerId == playerId))
            .OrderBy(g => g.SubmitDate)
            .ToListAsync(cancellationToken);
    }

    public async Task UpdateGameMessageIdAsync(int gameId, int messageId)
    {
        using var context = GetContext();
        // A single UPDATE runs in the database without loading the game. A missing id changes
        // nothing.
        await context.Games.Where(g => g.Id == gameId)
            .ExecuteUpdateAsync(s => s.SetProperty(g => g.TelegramMessageId, messageId));
    }

    /// <summary>
    /// Distinct keeps a repeated id from linking the same game twice. An empty list saves a message
    /// with no games.
    /// </summary>
    public async Task CreateConfirmationMessageAsync(int playerId, long telegramChatId, int messageId, int? topicId, IEnumerable<int> gameIds)
    {
        using var context = GetContext();
        context.ConfirmationMessages.Add(new ConfirmationMessageModel
        {
            PlayerId = playerId,
            TelegramChatId = telegramChatId,
            MessageId = messageId,
            TopicId = topicId,
            CreatedAt = _now(),
            Games = gameIds.Distinct().Select(id => new ConfirmationMessageGameModel { GameId = id }).ToList()
        });
        await context.SaveChangesAsync();
    }

    public async Task UpdateConfirmationMessageIdAsync(int id, int messageId)
    {
        using var context = GetContext();
        await context.ConfirmationMessages.Where(m => m.Id == id)
            .ExecuteUpdateAsync(s => s.SetProperty(m => m.MessageId, messageId));
    }

    public async Task<List<GameModel>> GetGamesByConfirmationMessageAsync(TelegramIds confirmationIds)
    {
        using var context = GetContext();
        // Left as a query, so the filter below runs as one SQL statement with a subquery. The
        // topic id is not compared.
        var gameIds = context.ConfirmationMessageGames
            .Where(mg => mg.ConfirmationMessage!.TelegramChatId == confirmationIds.ChatId
                && mg.ConfirmationMessage.MessageId == confirmationIds.MessageId)
            .Select(mg => mg.GameId);
        return await GamesWithPlayers(context).AsNoTracking()
            .Where(g => gameIds.Contains(g.Id))
            .OrderBy(g => g.Id)
            .ToListAsync();
    }

    public async Task<List<ConfirmationMessageModel>> GetConfirmationMessagesForGamesAsync(IEnumerable<int> gameIds)
    {
        // Materialized once, so Contains becomes a parameter list. Each returned message carries
        // all of its game links, not only the ones asked for, oldest message first.
        var ids = gameIds.ToList();
        using var context = GetContext();
        return await context.ConfirmationMessages.AsNoTracking()
            .Include(m => m.Games)
            .Where(m => m.Games.Any(mg => ids.Contains(mg.GameId)))
            .OrderBy(m => m.CreatedAt).ThenBy(m => m.Id)
            .ToListAsync();
    }

    /// <summary>
    /// With an ambient context, the query joins the caller's context, for example inside a
    /// recompute transaction, and that context is left open. Otherwise a context is opened here and
    /// disposed in finally. A null excludeGameId excludes no game.
    /// </summary>
    public async Task<bool> IsQualifyingMultiplierAppliedAsync(int hand1Id, int hand2Id, int? excludeGameId = null, TTRatingDB? ambientContext = null)
    {
        var context = ambientContext ?? GetContext();
        try
        {
            return await ForBoth(context.Games, hand1Id, hand2Id)
                .AnyAsync(g => g.IsValuable && g.IsQualifyingMultiplierApplied && g.Id != excludeGameId);
        }
        finally
        {
            if (ambientContext == null)
            {
                context.Dispose();
            }
        }
    }

    /// <summary>
    /// Counts other rated direct games between the two hands in either order over the last seven
    /// days, dated by ConfirmDate falling back to SubmitDate. The current game is left out. With
    /// the limit at 1, one such game three days ago gives a count of 1, and 1 &lt; 1 returns false.
    /// </summary>
    public async Task<bool> CanIncreaseRating400Async(int high400id, int low400id, int currentGameId, TTRatingDB? ambientContext = null)
    {
        var context = ambientContext ?? GetContext();
        try
        {
            var weekAgo = _now().AddDays(-7);
            var gamesInWeek = await ForBoth(Direct(context.Games), high400id, low400id)
                .CountAsync(g => g.IsValuable && g.Id != currentGameId && (g.ConfirmDate ?? g.SubmitDate) >= weekAgo);
            return gamesInWeek < Max400GamesFrequencyAllowedPerWeek;
        }
        finally
        {
            if (ambientContext == null)
            {
                context.Dispose();
            }
        }
    }

    /// <summary>
    /// Sets only the flag; ratings are not touched.
    /// </summary>
    public async Task SetQualifyingMultiplierAppliedAsync(int gameId)
    {
        using var context = GetContext();
        await context.Games.Where(g => g.Id == gameId)
            .ExecuteUpdateAsync(s => s.SetProperty(g => g.IsQualifyingMultiplierApplied, true));
    }

    /// <summary>
    /// Native tournament games still waiting for their rating, marked by IsConfirmed2 being false,
    /// oldest first. Imported external games are left out.
    /// </summary>
    public async Task<List<GameModel>> GetTournamentGamesWithoutRatingAsync()
    {
        using var context = GetContext();
        return await GamesWithPlayers(context).AsNoTracking()
            .Where(g => g.TournamentId != null && g.DiscardedById == null && !g.IsConfirmed2)
            .OrderBy(g => g.SubmitDate).ThenBy(g => g.Id)
            .ToListAsync();
    }

    public async Task<List<GameModel>> GetTournamentGamesAsync(int tournamentId)
    {
        using var context = GetContext();
        return await GamesWithPlayers(context).AsNoTracking()
            .Where(g => g.TournamentId == tournamentId && g.IsValuable)
            .OrderBy(g => g.ConfirmDate ?? g.SubmitDate).ThenBy(g => g.Id)
            .ToListAsync();
    }

    /// <summary>
    /// Sums this hand's own score on whichever side it played, over any game not discarded,
    /// confirmed or not. For example, 20 as first side plus 15 as second side gives 35. The
    /// nullable sum turns an empty set into 0.
    /// </summary>
    public async Task<decimal> GetScoreCountAsync(int handId, DateTime fromDate)
    {
        using var context = GetContext();
        var games = context.Games.Where(g => g.DiscardedById == null && g.SubmitDate >= fromDate);
        var asFirst = await games.Where(g => g.PlayerHand1Id == handId).SumAsync(g => (decimal?)g.Score1) ?? 0m;
        var asSecond = await games.Where(g => g.PlayerHand2Id == handId).SumAsync(g => (decimal?)g.Score2) ?? 0m;
        return asFirst + asSecond;
    }

    /// <summary>
    /// A total above MaxScorePerWindow is flagged, while exactly 50 passes. For example, 45 already
    /// scored in the last day plus 6 gives 51, so that hand's id is returned. Both hands fitting
    /// gives an empty list.
    /// </summary>
    public async Task<List<int>> ValidateGamesLimitAsync(int handId1, int handId2, decimal score1, decimal score2, int days = 1)
    {
        var fromDate = _now().AddDays(-days);
        var offending = new List<int>();
        if (await GetScoreCountAsync(handId1, fromDate) + score1 > MaxScorePerWindow)
        {
            offending.Add(handId1);
        }

        if (await GetScoreCountAsync(handId2, fromDate) + score2 > MaxScorePerWindow)
        {
            offending.Add(handId2);
        }

        return offending;
    }

    /// <summary>
    /// Keeps rated direct games since fromDate in which this hand's own score is above 8.9, oldest
    /// first.
    /// </summary>
    public async Task<List<GameModel>> GetValuableGamesForHandAsync(int handId, DateTime fromDate, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await Direct(GamesWithPlayers(context).AsNoTracking())
            .Where(g => g.IsValuable && g.SubmitDate >= fromDate
                && ((g.PlayerHand1Id == handId && g.Score1 > 8.9m) || (g.PlayerHand2Id == handId && g.Score2 > 8.9m)))
            .OrderBy(g => g.SubmitDate).ThenBy(g => g.Id)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Only the two scores per game are loaded, and the counting runs in memory. The own score is
    /// picked by the side the hand played.
    /// </summary>
    public async Task<(int WinsScored, int LossesScored, int Draws)> GetWinLossDrawForHandAsync(int handId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var scores = await Direct(context.Games)
            .Where(g => g.IsValuable && (g.PlayerHand1Id == handId || g.PlayerHand2Id == handId))
            .Select(g => g.PlayerHand1Id == handId
                ? new { Own = g.Score1, Other = g.Score2 }
                : new { Own = g.Score2, Other = g.Score1 })
            .ToListAsync(cancellationToken);
        return (scores.Count(s => s.Own > s.Other), scores.Count(s => s.Own < s.Other), scores.Count(s => s.Own == s.Other));
    }
}
