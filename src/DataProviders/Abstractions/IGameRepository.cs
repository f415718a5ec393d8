using ALDENO.DataProviders.Models;
using ALDENO.Pagination;
using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// CRUD for games.
/// </summary>
public interface IGameRepository
{
    /// <summary>
    /// Records a game from an external (national-site) tournament, tied to that tournament's id and
    /// the shared Telegram confirmation ids.
    /// </summary>
    Task<GameModel> RegisterExternalTournamentGameAsync(
        HandModel hand1,
        HandModel hand2,
        decimal score1,
        decimal score2,
        TelegramIds confirmationIds,
        int externalTournamentId);

    /// <summary>
    /// Records a game inside a native tournament; the same confirmation ids group it with the other
    /// games of that message.
    /// </summary>
    Task<GameModel> RegisterTournamentGameAsync(HandModel hand1, HandModel hand2, decimal score1, decimal score2,
        TelegramIds confirmationIds, int tournamentId);

    /// <summary>
    /// Records a direct game with per-side confirmation flags. The message ids are optional and
    /// stay null when no Telegram message was sent.
    /// </summary>
    Task<GameModel> RegisterNewUnconfirmedGameAsync(
        HandModel hand1,
        HandModel hand2,
        decimal score1,
        decimal score2,
        bool isConfirmed1,
        bool isConfirmed2,
        TelegramIds? confirmationIds = null,
        int? player1MessageId = null,
        int? player2MessageId = null);

    /// <summary>
    /// Returns null when no matching game is found for this game and player.
    /// </summary>
    Task<GameModel?> ConfirmGameAsync(int gameId, int playerId);
    /// <summary>
    /// Returns null when no matching game is found; the player id picks whose side of the game is
    /// discarded.
    /// </summary>
    Task<GameModel?> DiscardGameAsync(int gameId, int playerId);
    /// <summary>
    /// Reverts every game that shares the given confirmation ids. The list is nullable, so callers
    /// must handle null as well as an empty list.
    /// </summary>
    Task<List<GameModel>?> RevertGamesAsync(TelegramIds confirmationIds, int playerId);
    /// <summary>
    /// Single-game form of the revert above; returns null when there is nothing to revert.
    /// </summary>
    Task<GameModel?> RevertGameAsync(int gameId, int playerId);

    /// <summary>
    /// Update a confirmed ranked game: apply the new score/penalties, recompute ratings for it and every later
    /// ranked game of the two hands, and reset their <c>rating_calculated</c> flags so the ratings-recalculator
    /// service replays them in order. Everything happens inside one transaction.
    /// </summary>
    /// <param name="gameId">The game to edit.</param>
    /// <param name="newScore1">Corrected score of the first hand.</param>
    /// <param name="newScore2">Corrected score of the second hand.</param>
    /// <param name="recompute">
    /// Ratings callback: given the open <c>TTRatingDB</c> connection and the refreshed game, whose hands are back
    /// at their ratings before it, return the new rating deltas of both hands plus whether the qualifying-games
    /// multiplier applies.
    /// </param>
    /// <returns>The updated game, or <c>null</c> when the game doesn't exist or wasn't confirmed.</returns>
    Task<GameModel?> ReRateGameAsync(
        int gameId,
        decimal newScore1,
        decimal newScore2,
        Func<TTRatingDB, GameModel, Task<(int RatingDelta1, int RatingDelta2, bool IsQualifyingMultiplierApplied)>> recompute);

    /// <summary>
    /// Tournament counterpart of DiscardGameAsync; it is kept separate so tournament games go
    /// through their own path.
    /// </summary>
    Task<GameModel?> DiscardTournamentGameAsync(int gameId, int playerId);
    /// <summary>
    /// Looks the game up by its Telegram confirmation ids; returns null when no game carries them.
    /// </summary>
    Task<GameModel?> GetGameAsync(TelegramIds confirmationIds);
    /// <summary>
    /// Looks the game up by primary key; returns null when the id is unknown.
    /// </summary>
    Task<GameModel?> GetGameAsync(int gameId);
    /// <summary>
    /// Returns one page of a hand's games together with an optional import record, which may be
    /// null. Passing includeImages = false skips image loading.
    /// </summary>
    Task<(List<GameModel> games, ImportModel? import)> GetLatestGamesAsync(int handId, PageInfo pageInfo, bool includeImages = true, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns all games sharing one confirmation message, where GetGameAsync returns a single
    /// game.
    /// </summary>
    Task<List<GameModel>> GetAllGamesAsync(TelegramIds confirmationIds);

    /// <summary>
    /// Returns confirmed ranked games between the two ratings (both hand-direction orders) played on or
    /// before <paramref name="untilDate"/>, newest first, no more than <paramref name="limit"/>.
    /// </summary>
    Task<List<GameModel>> GetGamesForBothAsync(int hand1Id, int hand2Id, DateTime untilDate, int limit = 100);

    /// <summary>
    /// Ranked direct-pairing games between the two players' current default hands — used by the /best head-to-head
    /// summary. Tournament matches (game.GameType = Tournament) are NOT included: only UI-recorded normal games.
    /// </summary>
    Task<List<GameModel>> GetGamesForBothAsync(int hand1Id, PlayerModel player2, PageInfo pageInfo, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unpaged result, so its size grows with the whole confirmed-game history.
    /// </summary>
    Task<List<GameModel>> GetAllConfirmedGamesAsync();
    /// <summary>
    /// With the defaults, a zero time span and short.MaxValue attempts, the age and reminder-count
    /// filters are at their widest settings.
    /// </summary>
    Task<List<GameModel>> GetAllUnconfirmedGamesAsync(TimeSpan acceptableTimeSpan = default, short reminderAttempts = short.MaxValue);

    /// <summary>
    /// All unconfirmed games the given player is a participant of (either of the two hands), no older than
    /// <paramref name="noOlderThan"/>, oldest first. Used by the in-app confirmation inbox, which is bounded
    /// (no pagination) — this caps the window at 90 days so the result set stays small.
    /// </summary>
    Task<List<GameModel>> GetUnconfirmedGamesAsync(int playerId, TimeSpan noOlderThan = default, CancellationToken cancellationToken = default);
    /// <summary>
    /// Writes the ratings before the game and the deltas for the rated game found by its confirmation ids.
    /// </summary>
    Task<GameModel> UpdateGameRatingAsync(TelegramIds confirmationIds, int rating1, int rating2, int ratingDelta1, int ratingDelta2);
    /// <summary>
    /// Same write as the overload above, but the game is addressed by its id.
    /// </summary>
    Task<GameModel> UpdateGameRatingAsync(int gameId, int rating1, int rating2, int ratingDelta1, int ratingDelta2);
    /// <summary>
    /// Count that pairs with the paged GetGamesForBothAsync(hand1Id, player2, ...).
    /// </summary>
    Task<int> GetGamesCountForBothAsync(int hand1Id, PlayerModel player2);

    /// <summary>
    /// Confirmed ranked direct-pairing game counts between the two players, keyed by HandId (per-hand, so a favorite
    /// hand dominates). Server-side GROUP BY used by the /compare faceoff. Tournament matches excluded.
    /// </summary>
    Task<Dictionary<int, int>> GetGamesCountForBothByHandAsync(PlayerModel player1, PlayerModel player2, CancellationToken cancellationToken = default);
    /// <summary>
    /// Stores the Telegram message id later used to edit or reference the game's message.
    /// </summary>
    Task UpdateGameMessageIdAsync(int gameId, int messageId);
    /// <summary>
    /// A single confirmation message may cover several games; gameIds lists them all. topicId is
    /// null outside forum topics.
    /// </summary>
    Task CreateConfirmationMessageAsync(int playerId, long telegramChatId, int messageId, int? topicId, IEnumerable<int> gameIds);
    /// <summary>
    /// Replaces the stored message id on an existing confirmation message row, for example after
    /// the message is re-sent.
    /// </summary>
    Task UpdateConfirmationMessageIdAsync(int id, int messageId);
    /// <summary>
    /// Reverse lookup from a confirmation message to every game it covers.
    /// </summary>
    Task<List<GameModel>> GetGamesByConfirmationMessageAsync(TelegramIds confirmationIds);

    /// <summary>
    /// Returns confirmation messages that include at least one of the given game
    /// ids, oldest first. Ordering matters: when a chat has more than one confirmation message containing a game,
    /// the oldest (still-pending) one wins — not the newest, which makes no sense for a pending dispute. The
    /// caller builds the messageId → game map walking the list from the end, so the last assignment (oldest)
    /// survives.
    /// </summary>
    Task<List<ConfirmationMessageModel>> GetConfirmationMessagesForGamesAsync(IEnumerable<int> gameIds);

    /// <summary>
    /// Returns whether at least one qualifying multiplier (1.2 / 2.0) has already been applied,
    /// or any other iteration of the algorithm has reached its Elo cap, across any game between
    /// the two hands (except the game in progress), in either direction. Other iterations only
    /// participate while their cap is still unreached; once capped they are skipped per-game.
    /// </summary>
    Task<bool> IsQualifyingMultiplierAppliedAsync(int hand1Id, int hand2Id, int? excludeGameId = null, TTRatingDB? ambientContext = null);
    
    /// <summary>
    /// Returns true if both 400+ players may currently earn rating on their games against each other
    /// under the 400+ frequency limit: the same players have played <see cref="TTRating.Mathematics.TTRatingCalculator.Max400GamesFrequencyAllowedPerWeek"/>
    /// or fewer rated games (any order) within the past 7 days, not counting <paramref name="currentGameId"/>
    /// (so editing an existing game doesn't hit its own row). Tournament matches are excluded by the query,
    /// and the local platform date (UTC+2 — Ukraine/Kyiv) is used for the date filtering. Returns false once the
    /// window reaches the cap and the 7-day window hasn't fully elapsed.
    /// </summary>
    Task<bool> CanIncreaseRating400Async(int high400id, int low400id, int currentGameId, TTRatingDB? ambientContext = null);
    
    /// <summary>
    /// Marks the game so that IsQualifyingMultiplierAppliedAsync sees the multiplier as already
    /// used for this pair of hands.
    /// </summary>
    Task SetQualifyingMultiplierAppliedAsync(int gameId);
    /// <summary>
    /// Confirms the game and writes the ratings in a single call, so a confirmed game is never left
    /// without its ratings.
    /// </summary>
    Task<GameModel> ConfirmAndUpdateRatingAsync(int gameId, int playerId, int rating1, int rating2,
        int ratingDelta1, int ratingDelta2, bool isQualifyingMultiplierApplied);
    
    /// <summary>
    /// Tournament-game form of ConfirmAndUpdateRatingAsync.
    /// </summary>
    Task<GameModel> ConfirmTournamentGameAndUpdateRatingAsync(int gameId, int playerId, int rating1, int rating2,
        int ratingDelta1, int ratingDelta2, bool isQualifyingMultiplierApplied);

    /// <summary>
    /// Confirmed native-tournament games not yet processed for qualifying-multiplier handling / rating calculation
    /// (RatingCalculated = false), oldest ScoredAt first.
    /// </summary>
    Task<List<GameModel>> GetTournamentGamesWithoutRatingAsync();

    /// <summary>
    /// All confirmed games (both hands participate) for a native tournament, in the order they were played
    /// (oldest ScoredAt first). Used by the suspend/reactivate flow to recompute every participant's rating
    /// through the same machinery as a confirm/revert.
    /// </summary>
    Task<List<GameModel>> GetTournamentGamesAsync(int tournamentId);
    /// <summary>
    /// Sums a rating's scores from fromDate onward. The result is decimal because scores are
    /// decimal values.
    /// </summary>
    Task<decimal> GetScoreCountAsync(int handId, DateTime fromDate);
    /// <summary>
    /// Checks the games-per-window limit for the two hands, with a default window of 1 day. The
    /// returned ints are offending ids; an empty list means the limit passes.
    /// </summary>
    Task<List<int>> ValidateGamesLimitAsync(int handId1, int handId2, decimal score1, decimal score2, int days = 1);

    /// <summary>
    /// Confirmed ranked direct-pairing (non-tournament) games of a hand played on or after
    /// <paramref name="fromDate"/> in which it scored a valuable point (score &gt; 8.9). Any opponent; oldest first.
    /// </summary>
    Task<List<GameModel>> GetValuableGamesForHandAsync(int handId, DateTime fromDate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Hand's rated-game outcomes over its entire career: wins by score, losses by score, and score-equal games
    /// recorded as draws. All ranked direct games (confirmed in rating engine).
    /// </summary>
    Task<(int WinsScored, int LossesScored, int Draws)> GetWinLossDrawForHandAsync(int handId, CancellationToken cancellationToken = default);
}
