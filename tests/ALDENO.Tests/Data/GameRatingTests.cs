/*
 * These tests exercise rating and game storage directly through RatingCalculator and
 * GameRepository on the test database, without the bot. A game is registered from one player's
 * hand against another's, confirmed by the opponent, and then checked for rating deltas, game
 * counts and qualification points. Other paths revert, discard or re-rate the game. Each test
 * makes fresh players, and games are picked out by their ids.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ALDENO.Configuration;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;
using ALDENO.RatingSystems;
using ALDENO.Types;
using Xunit;

namespace ALDENO.Tests.Data;

public class GameRatingTests
{
    /// <summary>
    /// The repository is shared by the class's tests. Calculator builds a new calculator over it on
    /// each access.
    /// </summary>
    private readonly GameRepository _games = new(NullLoggerFactory.Instance, TestDatabase.ConnectionString, new AldenoConfiguration(), TimeProvider.System);
    private RatingCalculator Calculator => new(new EloSystem(1), _games);

    [Fact]
    public async Task Game_is_confirmed_by_both_rated_and_reverted()
    {
        var rated = await TestDatabase.AddPlayerAsync("Rated", games: 40, qualificationPoints: 10);
        var newbie = await TestDatabase.AddPlayerAsync("Newbie");
        // The rated player is the author, on hand 1.
        var game = await Calculator.RegisterGameAsync(rated.Hands[0], newbie.Hands[0], "3:1", new TelegramIds(-1, 1));

        // The author's confirmation is already there, so confirming again changes nothing.
        var pending = await Calculator.ConfirmGameAndUpdateRatingAsync(game.Id, rated.Id);
        Assert.False(pending.IsValuable);
        // Ratings stay at the starting 1000 until the opponent confirms.
        Assert.Equal(1000, pending.PlayerHand1.Rating);

        var confirmed = await Calculator.ConfirmGameAndUpdateRatingAsync(game.Id, newbie.Id);
        // Elo over 4 sets at 3:1: the rated player (K 20) gains 18. The unqualified one loses half of
        // the loss at the qualification coefficient (40): 1000 - 34 / 2.
        Assert.Equal((1018, 983), (confirmed.PlayerHand1.Rating, confirmed.PlayerHand2.Rating));
        Assert.Equal((18, -17), (confirmed.RatingDelta1, confirmed.RatingDelta2));
        // Each player counts one more game: 40 becomes 41 and 0 becomes 1.
        Assert.Equal((41, 1), (confirmed.PlayerHand1.Games, confirmed.PlayerHand2.Games));
        // Qualification points grow by one each, from 10 to 11 and from 0 to 1.
        Assert.Equal((11, 1), (confirmed.PlayerHand1.QualificationPoints, confirmed.PlayerHand2.QualificationPoints));
        Assert.True(confirmed.IsValuable && confirmed.IsQualifying && confirmed.IsQualifyingMultiplierApplied);
        await Assert.ThrowsAsync<GameAlreadyConfirmedException>(() => Calculator.ConfirmGameAndUpdateRatingAsync(game.Id, newbie.Id));
        // A confirmed game cannot be discarded; the repository returns null.
        Assert.Null(await _games.DiscardGameAsync(game.Id, newbie.Id));

        // Reverting restores ratings and game counts. A second revert returns null.
        var reverted = await _games.RevertGameAsync(game.Id, newbie.Id);
        Assert.Equal((1000, 1000), (reverted!.PlayerHand1.Rating, reverted.PlayerHand2.Rating));
        Assert.Equal((40, 0), (reverted.PlayerHand1.Games, reverted.PlayerHand2.Games));
        Assert.False(reverted.IsValuable);
        Assert.Null(await _games.RevertGameAsync(game.Id, newbie.Id));
    }

    [Fact]
    public async Task Second_game_of_a_pair_gets_no_qualification_multiplier()
    {
        var rated = await TestDatabase.AddPlayerAsync("Rated", games: 40, qualificationPoints: 10);
        var newbie = await TestDatabase.AddPlayerAsync("Newbie");
        foreach (var expectMultiplier in new[] { true, false })
        {
            // The newbie wins 3:1 here. The same pair plays twice, and only the first game gets
            // the multiplier.
            var game = await Calculator.RegisterGameAsync(rated.Hands[0], newbie.Hands[0], "1:3", new TelegramIds(-1, 2));
            var confirmed = await Calculator.ConfirmGameAndUpdateRatingAsync(game.Id, newbie.Id);
            Assert.Equal(expectMultiplier, confirmed.IsQualifyingMultiplierApplied);
        }
    }

    [Fact]
    public async Task Recalculation_rates_confirmed_games_again_and_counts_each_once()
    {
        var winner = await TestDatabase.AddPlayerAsync("Winner", games: 40, qualificationPoints: 10);
        var loser = await TestDatabase.AddPlayerAsync("Loser");
        var ids = new List<int>();
        foreach (var score in new[] { "3:1", "3:0" })
        {
            var game = await Calculator.RegisterGameAsync(winner.Hands[0], loser.Hands[0], score, new TelegramIds(-1, 5));
            ids.Add((await Calculator.ConfirmGameAndUpdateRatingAsync(game.Id, loser.Id)).Id);
        }

        // As /recalculaterating does: every confirmed game, loaded once, rated again in turn.
        var games = (await _games.GetAllConfirmedGamesAsync()).Where(g => ids.Contains(g.Id)).ToList();
        foreach (var game in games)
        {
            await Calculator.RecoverTournamentGameRatingAsync(game);
        }

        var recalculated = new List<GameModel>();
        foreach (var id in ids)
        {
            recalculated.Add((await _games.GetGameAsync(id))!);
        }
        var hand = recalculated[^1].PlayerHand1;
        // The loaded rating is shifted by the new deltas minus the old ones. If recalculation
        // reproduces the same deltas, the expected rating is unchanged.
        Assert.Equal(games[^1].PlayerHand1.Rating + recalculated.Sum(g => g.RatingDelta1) - games.Sum(g => g.RatingDelta1), hand.Rating);
        // 40 games plus two, so re-rating did not count either game again.
        Assert.Equal(42, hand.Games);
    }

    [Fact]
    public async Task Unconfirmed_game_is_discarded()
    {
        var player1 = await TestDatabase.AddPlayerAsync("Author");
        var player2 = await TestDatabase.AddPlayerAsync("Opponent");
        var game = await Calculator.RegisterGameAsync(player1.Hands[0], player2.Hands[0], "2:0", new TelegramIds(-1, 3));

        var discarded = await _games.DiscardGameAsync(game.Id, player2.Id);

        Assert.Equal(player2.Id, discarded!.DiscardedById);
        // A discarded game can no longer be confirmed; the repository returns null.
        Assert.Null(await _games.ConfirmGameAsync(game.Id, player2.Id));
        // The opponent's game count stays at 0 because a discarded game is not counted.
        Assert.Equal(0, discarded.PlayerHand2.Games);
    }
}
