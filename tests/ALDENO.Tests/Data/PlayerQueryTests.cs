/*
 * Integration tests of player search, the nearby top and player merging, run against the test
 * database. Each test adds its own players through TestDatabase and asserts only on those, so rows
 * left by earlier runs do not break it. xUnit builds a new instance for each test, so every test
 * gets its own DbService and GameRepository on the same connection string.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using ALDENO.Configuration;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;
using ALDENO.Helpers;
using ALDENO.Pagination;
using ALDENO.RatingSystems;
using ALDENO.Types;
using Xunit;

namespace ALDENO.Tests.Data;

public class PlayerQueryTests
{
    private readonly DbService _database = new(NullLoggerFactory.Instance, TestDatabase.ConnectionString, new AldenoConfiguration(), TimeProvider.System);
    private readonly GameRepository _games = new(NullLoggerFactory.Instance, TestDatabase.ConnectionString, new AldenoConfiguration(), TimeProvider.System);

    [Theory]
    [InlineData("Шапошников", "Shaposhnikov")]
    [InlineData("Kuznetsov", "Кузнецов")]
    public async Task Name_search_finds_the_other_script(string name, string query)
    {
        // A word in a tenth of the rows or more weighs less than one, and a row matched only through
        // a lowered ('<') variant of it scores below zero: the name is given to a fifth of the players.
        using (var context = TestDatabase.Context())
        {
            // Tops the name up to a fifth of all players. For example, 1000 players with 150
            // already named gives 200 - 150 = 50 new rows, so the name is still over a tenth after
            // the insert.
            var missing = await context.Players.CountAsync() / 5 - await context.Players.CountAsync(p => p.Name == name);
            // Math.Max turns a negative shortfall into zero rows when the name is already common
            // enough.
            context.Players.AddRange(Enumerable.Range(0, Math.Max(0, missing)).Select(_ => new PlayerModel { Name = name }));
            await context.SaveChangesAsync();
        }

        // Added after the padding, so the assertion looks for one known id among many rows with
        // the same name.
        var player = await TestDatabase.AddPlayerAsync(name);

        // The pattern built from the query in the other script and the raw query are both passed,
        // and a page of 1000 rows is read.
        var (results, _) = await _database.SearchByName(Helper.CreateMultilanguageSearchPattern(query), new PageInfo { PageSize = 1000 }, rawQuery: query);

        Assert.Contains(results, r => r.Player.Id == player.Id);
    }

    [Fact]
    public async Task Top_with_a_radius_keeps_nearby_players_only()
    {
        // A random spot, so players of earlier runs stay out of the radius.
        var (longitude, latitude) = (Random.Shared.Next(-170, 170) + 0.5, Random.Shared.Next(-60, 60) + 0.5);
        // Both players have the same games and points, so only location separates them. Near is
        // 0.01° of longitude east of the centre; far is 1° east, which is tens of kilometres at
        // the latitudes drawn here.
        var near = await TestDatabase.AddPlayerAsync("Near", games: 5, qualificationPoints: 10, location: TestDatabase.At(longitude + 0.01, latitude));
        var far = await TestDatabase.AddPlayerAsync("Far", games: 5, qualificationPoints: 10, location: TestDatabase.At(longitude + 1, latitude));

        var top = await new TopRepository(NullLoggerFactory.Instance, TestDatabase.ConnectionString, TimeProvider.System)
            .GetTopAsync(null, new PageInfo(), near, location: TestDatabase.At(longitude, latitude), distance: 5000);

        // Only near's main hand is in the top, and the asking player ranks first.
        Assert.Equal([near.Hands[0].Id], top.Top.Values.Select(h => h.Id));
        Assert.Equal([1], top.PlayerPositions);
    }

    [Fact]
    public async Task Merged_player_hands_over_games_and_is_removed()
    {
        var calculator = new RatingCalculator(new EloSystem(1), _games);
        var source = await TestDatabase.AddPlayerAsync("Duplicate");
        var destination = await TestDatabase.AddPlayerAsync("Original");
        var opponent = await TestDatabase.AddPlayerAsync("Opponent");
        // The duplicate is player 1 of a confirmed game, so the merge has a game to move over.
        var game = await calculator.RegisterGameAsync(source.Hands[0], opponent.Hands[0], "3:2", new TelegramIds(-1, 4));
        await calculator.ConfirmGameAndUpdateRatingAsync(game.Id, opponent.Id);

        // Moves source's data onto destination and deletes source.
        await _database.MergePlayersAsync(source.Id, destination.Id);

        Assert.Equal(destination.Hands[0].Id, (await _games.GetGameAsync(game.Id))!.PlayerHand1Id);
        using var context = TestDatabase.Context();
        Assert.False(await context.Players.AnyAsync(p => p.Id == source.Id));
        // Players who played each other are not merged.
        await Assert.ThrowsAsync<MergePlayersException>(() => _database.MergePlayersAsync(opponent.Id, destination.Id));
    }
}
