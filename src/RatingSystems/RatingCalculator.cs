/*
 * Registers games, records each side's confirmation and turns confirmed results into rating
 * changes. An IRatingSystem computes the raw ratings and an IGameRepository stores everything.
 * Once a game counts as confirmed, CalculateNewRatingAsync validates it, asks the repository
 * whether a gap above 400 may still raise a rating, and runs the rating system.
 * ApplyQualificationRulesAsync then adjusts the result when exactly one player is below the
 * qualification threshold. Callers hand the old ratings and the resulting deltas to the
 * repository, which applies them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using ALDENO.Configuration;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;
using ALDENO.Extensions;
using ALDENO.Types;


namespace ALDENO.RatingSystems;

public class RatingCalculator : IRatingCalculator
{
    private IRatingSystem _ratingSystem;
    internal readonly IGameRepository _gameRepository;

    public RatingCalculator(IRatingSystem _ratingSystem, IGameRepository _gameRepository)
    {
        this._ratingSystem = _ratingSystem;
        this._gameRepository = _gameRepository;
    }

    /// <summary>
    /// An unparsable score is rejected with ArgumentException before the repository is touched; by
    /// default the game is stored with side 1 already confirmed and side 2 pending.
    /// </summary>
    internal async Task<GameModel> RegisterGameAsync(HandModel hand1, HandModel hand2, string score, TelegramIds confirmationIds, bool isConfirmed1 = true, bool isConfirmed2 = false)
    {
        if (!TryParseScoreValue(score, out int score1, out int score2))
        {
            throw new ArgumentException($"Unable to parse input score value: {score}.");
        }

        return await _gameRepository.RegisterNewUnconfirmedGameAsync(hand1, hand2, score1, score2,
            isConfirmed1, isConfirmed2, confirmationIds);
    }

    public async Task<GameModel> ConfirmGameAndUpdateRatingAsync(int gameId, int playerId)
    {
        var game = await _gameRepository.GetGameAsync(gameId) ?? throw new GameNotFoundException(gameId);

        if (game.IsConfirmed())
        {
            throw new GameAlreadyConfirmedException(game);
        }

        // Only the side whose hand belongs to playerId is marked, and the OR keeps an earlier
        // confirmation; an id matching neither side leaves both flags as they were.
        game.IsConfirmed1 = game.PlayerHand1.PlayerId == playerId || game.IsConfirmed1;
        game.IsConfirmed2 = game.PlayerHand2.PlayerId == playerId || game.IsConfirmed2;
        // ??= keeps the date of an earlier confirmation; otherwise the current UTC time is used.
        game.ConfirmDate ??= DateTime.UtcNow;

        // Until game.IsConfirmed() holds after this update, only the confirmation is stored and
        // the ratings stay as they are.
        if (!game.IsConfirmed())
        {
            return await _gameRepository.ConfirmGameAsync(gameId, playerId);
        }

        var (oldRating1, oldRating2, ratingDelta1, ratingDelta2, isQualificationMultiplierApplied) =
            await CalculateNewRatingAsync(game);

        return await _gameRepository.ConfirmAndUpdateRatingAsync(gameId, playerId, oldRating1, oldRating2, ratingDelta1, ratingDelta2, isQualificationMultiplierApplied);
    }

    /// <summary>
    /// Unconfirmed games come back unchanged; for confirmed ones the deltas are stored through
    /// UpdateGameRatingAsync and the multiplier flag is discarded.
    /// </summary>
    private async Task<GameModel> CalculateAndUpdateRatingAsync(GameModel game)
    {
        if (game.IsConfirmed())
        {
            var (oldRating1, oldRating2, ratingDelta1, ratingDelta2, _) =
                await CalculateNewRatingAsync(game);

            return await _gameRepository.UpdateGameRatingAsync(game.Id, oldRating1, oldRating2, ratingDelta1, ratingDelta2);
        }

        return game;
    }

    /// <summary>
    /// Recovery reuses the tournament confirmation path, so side 2 is marked confirmed and the
    /// ratings are recomputed from the ratings on the game's hands.
    /// </summary>
    public virtual async Task<GameModel> RecoverTournamentGameRatingAsync(GameModel game)
    {
        return await ConfirmTournamentGameAndUpdateRatingAsync(game);
    }

    /// <summary>
    /// Tournament games arrive with side 1 already confirmed, so this marks side 2 and passes side
    /// 2's player id to the repository as the confirming player.
    /// </summary>
    public virtual async Task<GameModel> ConfirmTournamentGameAndUpdateRatingAsync(GameModel game)
    {
        game.IsConfirmed2 = true;
        game.ConfirmDate ??= DateTime.UtcNow;

        var (oldRating1, oldRating2, ratingDelta1, ratingDelta2, isQualificationMultiplierApplied) =
            await CalculateNewRatingAsync(game);

        return await _gameRepository.ConfirmTournamentGameAndUpdateRatingAsync(game.Id, game.PlayerHand2.PlayerId, oldRating1, oldRating2, ratingDelta1, ratingDelta2, isQualificationMultiplierApplied);
    }

    /// <summary>
    /// Returns the old ratings and the deltas rather than the new ratings; ambientContext is passed
    /// to every repository read so the re-rating path reads inside the repository's own context.
    /// </summary>
    internal async Task<(int, int, int, int, bool)> CalculateNewRatingAsync(GameModel game, TTRatingDB? ambientContext = null)
    {
        #region Game validation

        // A game without ConfirmDate or with either hand missing is rejected with an exception
        // before any rating is read.
        ArgumentNullException.ThrowIfNull(game, nameof(game));

        if (!game.ConfirmDate.HasValue)
        {
            throw new ArgumentException("ConfirmDate should contain a value for confirmed games.");
        }

        if (game.PlayerHand1 == null)
        {
            throw new ArgumentNullException(nameof(game.PlayerHand1), "Unable to get player information from a database.");
        }
        if (game.PlayerHand2 == null)
        {
            throw new ArgumentNullException(nameof(game.PlayerHand2), "Unable to get player information from a database.");
        }

        var player1 = game.PlayerHand1;
        var player2 = game.PlayerHand2;

        var oldRating1 = player1.Rating;
        var oldRating2 = player2.Rating;

        var canIncreaseRating400 = true;

        // Only when the stored ratings are more than 400 apart does the repository decide
        // canIncreaseRating400, given the hand ids of the higher and lower rated sides and this
        // game's id; otherwise it stays true.
        if (Math.Abs(player1.Rating - player2.Rating) > 400)
        {
            var higherId = player1.Rating > player2.Rating ? player1.Id : player2.Id;
            var lowerId = player1.Rating < player2.Rating ? player1.Id : player2.Id;
            canIncreaseRating400 =
                await _gameRepository.CanIncreaseRating400Async(higherId, lowerId, game.Id, ambientContext);
        }
        #endregion

        #region Combined rating

        // The flag goes to the rating system, and isQualified keeps its default false on this
        // first pass.
        _ratingSystem.CalculateNewRating(player1, player2, game.Score1, game.Score2, out var newRating1, out var newRating2,
            canIncreaseRating400: canIncreaseRating400);

        #endregion

        var qualRulesResult =
            await ApplyQualificationRulesAsync(game, oldRating1, oldRating2, player1, player2, newRating1, newRating2,
                canIncreaseRating400, ambientContext);

        newRating1 = qualRulesResult.Item1;
        newRating2 = qualRulesResult.Item2;
        var isQualifyingMultiplierApplied = qualRulesResult.Item3;

        // Deltas are taken against the ratings read before any calculation, so they include the
        // qualification adjustment.
        var ratingDelta1 = newRating1 - oldRating1;
        var ratingDelta2 = newRating2 - oldRating2;

        return (oldRating1, oldRating2, ratingDelta1, ratingDelta2, isQualifyingMultiplierApplied);
    }

    internal async Task<(int, int, bool)> ApplyQualificationRulesAsync(GameModel game, int oldRating1, int oldRating2, HandModel player1, HandModel player2, int newRating1, int newRating2, bool canIncreaseRating400, TTRatingDB? ambientContext = null)
    {
        #region Qualification rules

        // The XOR lets the rules run only when exactly one player is below EloQualificationPoints;
        // if both or neither are, the first result stands and the flag is false.
        if (!(player1.QualificationPoints < AldenoConfiguration.EloQualificationPoints
            ^ player2.QualificationPoints < AldenoConfiguration.EloQualificationPoints))
        {
            return (newRating1, newRating2, false); // no changes
        }

        var ratingDelta1 = newRating1 - oldRating1;
        var ratingDelta2 = newRating2 - oldRating2;

        var newQualifiedRating1 = newRating1;
        var newQualifiedRating2 = newRating2;

        var isQualifyingMultiplierApplied = false;

        // The game id is passed only on the ambientContext path used by re-rating; a normal
        // confirmation passes null.
        var isQualifyingMultiplierAlreadyApplied =
            await _gameRepository.IsQualifyingMultiplierAppliedAsync(player1.Id, player2.Id, ambientContext == null ? (int?)null : game.Id, ambientContext);
        
        // If the multiplier has not yet been used for this pair, the ratings are recomputed with
        // isQualified set and the returned flag becomes true; otherwise the first result is reused
        // below.
        if (!isQualifyingMultiplierAlreadyApplied)
        {
            isQualifyingMultiplierApplied = true;
            _ratingSystem.CalculateNewRating(player1, player2, game.Score1, game.Score2, out newQualifiedRating1,
                out newQualifiedRating2, isQualified: true, canIncreaseRating400: canIncreaseRating400);
        }

        // The unqualified player takes a gain in full but only half a loss, with integer division
        // truncating toward zero: old 30000 and qualified result 29938 give 30000 + (-62) / 2 =
        // 29969. The qualified opponent keeps a gain from the first calculation and never loses
        // rating.
        if (player1.QualificationPoints < AldenoConfiguration.EloQualificationPoints)
        {
            newRating1 = newQualifiedRating1 > oldRating1
                ? newQualifiedRating1
                : oldRating1 + (newQualifiedRating1 - oldRating1) / 2;

            newRating2 = newRating2 - oldRating2 > 0 ? oldRating2 + ratingDelta2 : oldRating2;
        }
        else
        {
            newRating2 = newQualifiedRating2 > oldRating2 ? newQualifiedRating2
                : oldRating2 + (newQualifiedRating2 - oldRating2) / 2;

            newRating1 = newRating1 - oldRating1 > 0 ? oldRating1 + ratingDelta1 : oldRating1;
        }
        #endregion

        return (newRating1, newRating2, isQualifyingMultiplierApplied);
    }

    public virtual async Task<GameModel> ConfirmTournamentMatchAsync(TournamentMatchModel match, HandModel hand1, HandModel hand2, long? telegramChatId = null)
    {
        ArgumentNullException.ThrowIfNull(match, nameof(match));

        // Walkovers are refused before anything is registered.
        if (match.IsWalkover)
        {
            throw new ArgumentException("Walkover matches do not affect Elo rating and must not go through ConfirmTournamentMatchAsync.");
        }

        // Missing match scores become 0, and equal scores leave both ratings unchanged; the
        // Telegram ids carry only a chat id when one is given, otherwise default.
        var game = await _gameRepository.RegisterTournamentGameAsync(
            hand1,
            hand2,
            match.Score1 ?? 0,
            match.Score2 ?? 0,
            telegramChatId.HasValue ? new TelegramIds { ChatId = telegramChatId.Value } : default,
            match.TournamentId
        );

        // Side 1 is marked confirmed and the date is overwritten here;
        // ConfirmTournamentGameAndUpdateRatingAsync then marks side 2.
        game.IsConfirmed1 = true;
        game.ConfirmDate = DateTime.UtcNow;

        return await ConfirmTournamentGameAndUpdateRatingAsync(game);
    }

    public virtual async Task<GameModel> ReRateTournamentMatchAsync(int gameId, decimal newScore1, decimal newScore2)
    {
        // The recalculation runs inside the repository's context and receives it as
        // ambientContext, so its reads see the game being re-rated. A game that is missing or not
        // rated is reported as not found.
        return await _gameRepository.ReRateGameAsync(gameId, newScore1, newScore2, async (context, game) =>
        {
            // Only the deltas and the multiplier flag go back to the repository; the old ratings
            // from this calculation are dropped.
            var (_, _, ratingDelta1, ratingDelta2, isQualificationMultiplierApplied) =
                await CalculateNewRatingAsync(game, context);
            return (ratingDelta1, ratingDelta2, isQualificationMultiplierApplied);
        }) ?? throw new GameNotFoundException(gameId);
    }

    /// <summary>
    /// Splits on ':' first and, if that yields fewer than two parts, on spaces with empty pieces
    /// removed, so "3:1" and "3  1" both give 3 and 1; parts beyond the second are ignored.
    /// </summary>
    internal static bool TryParseScoreValue(string score, out int score1, out int score2)
    {
        try
        {
            var scoreStr = score.Split(':');
            if (scoreStr.Length < 2)
            {
                scoreStr = score.Split(' ').Where(p => !string.IsNullOrEmpty(p)).ToArray();
            }

            score1 = int.Parse(scoreStr[0]);
            score2 = int.Parse(scoreStr[1]);

            // Negative values return false, but the outputs keep the parsed numbers.
            return score1 >= 0 && score2 >= 0;
        }
        catch
        {
            // A null score, a single part such as "3-1", or non-numeric text throws inside the try
            // and ends here with both outputs zeroed.
            score1 = 0;
            score2 = 0;
            return false;
        }
    }
}
