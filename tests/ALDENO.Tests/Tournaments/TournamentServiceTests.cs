/*
 * Drives the tournament service end to end over the test database, resolved from the same
 * registrations the program uses. The service provider is built once for all tests, and each test
 * instance opens its own async scope. Scoped services such as the tournament service and the
 * repository are therefore shared within a test and disposed after it. CreateAsync opens a
 * registration-stage tournament for an organizer, and RegisterAsync adds freshly created players
 * to it. The tests then start, score, finish or cancel the tournament and check each refusal by
 * its TournamentServiceError.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.DI;
using ALDENO.Timers;
using ALDENO.Tests.Data;
using ALDENO.Tournaments;
using ALDENO.Tournaments.Rttf;
using ALDENO.Types;
using Xunit;

namespace ALDENO.Tests.Tournaments;

/// <summary>
/// The tournament jobs through <see cref="ITournamentService"/> as the program registers it, over
/// the test database.
/// </summary>
public class TournamentServiceTests : IAsyncLifetime
{
    /// <summary>
    /// Built lazily on first use and kept for the process. The in-memory connection string is added
    /// after appsettings.json, so it overrides any value that file holds.
    /// </summary>
    private static readonly Lazy<ServiceProvider> _provider = new(() =>
    {
        var configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:Default"] = TestDatabase.ConnectionString })
            .Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddCoreServices(configuration);
        services.AddActions(configuration);
        services.AddParsers(configuration);
        return services.BuildServiceProvider();
    });

    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets a fresh scope, disposed
    /// in DisposeAsync.
    /// </summary>
    private readonly AsyncServiceScope _scope = _provider.Value.CreateAsyncScope();
    /// <summary>
    /// Resolved on each access but from the same scope, so scoped registrations return one instance
    /// throughout a test.
    /// </summary>
    private ITournamentService Service => _scope.ServiceProvider.GetRequiredService<ITournamentService>();
    private ITournamentRepository Repository => _scope.ServiceProvider.GetRequiredService<ITournamentRepository>();

    /// <summary>
    /// No setup is needed, since the scope is opened when the instance is made.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await _scope.DisposeAsync();

    /// <summary>An open tournament of the organizer, its results rated as they are confirmed.</summary>
    private async Task<TournamentModel> CreateAsync(PlayerModel organizer, TournamentType type, byte? maxParticipants = null, int? minRating = null)
    {
        // A Guid in the name keeps each created tournament distinct. The start is set a day ahead,
        // and self-scheduled scores follow the policy for the type.
        var (tournament, error) = await Service.CreateTournamentAsync(new TournamentModel
        {
            Name = $"Cup {Guid.NewGuid():N}",
            OrganizerId = organizer.Id,
            Status = TournamentStatus.Registration,
            TournamentType = type,
            StartDate = DateTime.UtcNow.AddDays(1),
            MaxParticipants = maxParticipants,
            MinRating = minRating,
            IsOneDayFormat = false,
            AllowSelfScheduledScores = TournamentTypePolicy.AllowsSelfScheduledScores(type),
        });
        Assert.Null(error);
        return tournament!;
    }

    private async Task<List<PlayerModel>> RegisterAsync(TournamentModel tournament, int count)
    {
        var players = new List<PlayerModel>();
        for (var i = 0; i < count; i++)
        {
            // The name is 'Player' plus the first 8 hex digits of a Guid, 14 characters in all.
            // Ratings fall by 50 per player, 1500, 1450, 1400, so earlier entries are stronger.
            var player = await TestDatabase.AddPlayerAsync($"Player{Guid.NewGuid():N}"[..14], rating: 1500 - i * 50);
            Assert.Null((await Service.RegisterAsync(tournament.Id, player.Id, HandType.Main)).error);
            players.Add(player);
        }
        return players;
    }

    [Fact]
    public async Task Round_robin_runs_from_registration_to_rated_results_and_exports()
    {
        var organizer = await TestDatabase.AddPlayerAsync("Organizer");
        // At most three players, and none rated below 900.
        var tournament = await CreateAsync(organizer, TournamentType.RoundRobin, maxParticipants: 3, minRating: 900);
        var weak = await TestDatabase.AddPlayerAsync("Weak", rating: 800);
        var players = await RegisterAsync(tournament, 2);
        // An 800-rated player is refused by the minimum rating, and a second registration of the
        // same player is refused as a duplicate.
        Assert.Equal(TournamentServiceError.ParticipantRatingNotEligible, (await Service.RegisterAsync(tournament.Id, weak.Id, HandType.Main)).error);
        Assert.Equal(TournamentServiceError.AlreadyRegistered, (await Service.RegisterAsync(tournament.Id, players[0].Id, HandType.Main)).error);
        // A second call restarts the rating sequence, so this third player also starts at 1500.
        players.AddRange(await RegisterAsync(tournament, 1));
        var late = await TestDatabase.AddPlayerAsync("Late");
        // Three participants fill the tournament, so a fourth is refused.
        Assert.Equal(TournamentServiceError.TournamentFull, (await Service.RegisterAsync(tournament.Id, late.Id, HandType.Main)).error);

        // Only the organizer may start it; a participant gets Forbidden.
        Assert.Equal(TournamentServiceError.Forbidden,
            (await Service.StartTournamentAsync(tournament.Id, players[0].Id, 1, TournamentType.RoundRobin, null)).error);
        var (started, startError, matchesCount, groupCount) =
            await Service.StartTournamentAsync(tournament.Id, organizer.Id, 1, TournamentType.RoundRobin, null);
        Assert.Null(startError);
        // Three players in round robin make three matches and no groups.
        Assert.Equal((TournamentStatus.Active, 3, 0), (started!.Status, matchesCount, groupCount));
        Assert.Equal(TournamentServiceError.RegistrationClosed, (await Service.RegisterAsync(tournament.Id, late.Id, HandType.Main)).error);
        // Once the tournament has started, registration is closed and a participant can no longer
        // withdraw.
        Assert.Equal(TournamentServiceError.CannotCancelAfterStart, await Service.CancelRegistrationAsync(tournament.Id, players[0].Id));

        // The stronger player of each match wins 3:1, as submitted by the first side and confirmed
        // by the other.
        var ids = started.Participants.ToDictionary(p => p.Id, p => p.PlayerId);
        foreach (var match in await Repository.GetMatchesAsync(tournament.Id))
        {
            var (first, second) = (ids[match.Participant1Id!.Value], ids[match.Participant2Id!.Value]);
            // The winner is whichever player comes earlier in the players list.
            var firstWins = players.FindIndex(p => p.Id == first) < players.FindIndex(p => p.Id == second);
            // With the last argument false, a submission leaves the match in progress until the
            // opponent confirms. The submitter may not confirm it, and the opponent's confirmation
            // completes the match and records a game.
            var (submitted, submitError) = await Service.SubmitScoreAsync(match.Id, tournament.Id, first, firstWins ? 3 : 1, firstWins ? 1 : 3, false);
            Assert.Null(submitError);
            Assert.Equal(TournamentMatchStatus.InProgress, submitted!.Status);
            Assert.Equal(TournamentServiceError.CannotConfirmOwnScore, (await Service.ConfirmScoreAsync(match.Id, tournament.Id, first, false)).error);
            var (confirmed, confirmError) = await Service.ConfirmScoreAsync(match.Id, tournament.Id, second, false);
            Assert.Null(confirmError);
            Assert.Equal(TournamentMatchStatus.Completed, confirmed!.Status);
            Assert.NotNull(confirmed.GameId);
        }

        // A participant may not finish the tournament. The organizer's finish returns an empty
        // unrated list and sets the status to Finished.
        Assert.Equal(TournamentServiceError.FinishNotAllowed, (await Service.FinishTournamentAsync(tournament.Id, players[0].Id, false)).error);
        var (finished, finishError, unrated) = await Service.FinishTournamentAsync(tournament.Id, organizer.Id, false);
        Assert.Null(finishError);
        Assert.Empty(unrated);
        Assert.Equal(TournamentStatus.Finished, finished!.Status);

        var standings = await Repository.CalculateStandingsAsync(tournament.Id);
        // players[0] won both its matches and players[1] beat players[2], so the standings and
        // stored placements run 1, 2, 3 in list order.
        Assert.Equal(players.Select(p => p.Id), standings.OrderBy(s => s.Place).Select(s => s.PlayerId));
        var byPlayer = finished.Participants.ToDictionary(p => p.PlayerId);
        Assert.Equal(new int?[] { 1, 2, 3 }, players.Select(p => byPlayer[p.Id].Placement));
        // The champion gains rating and the last player loses it.
        Assert.True(byPlayer[players[0].Id].RatingDelta > 0);
        Assert.True(byPlayer[players[2].Id].RatingDelta < 0);
        using (var context = TestDatabase.Context())
        {
            var hand = context.Hands.Single(h => h.PlayerId == players[0].Id && h.HandType == HandType.Main);
            // players[0] registered at 1500, so its stored main hand equals 1500 plus the delta.
            Assert.Equal(1500 + byPlayer[players[0].Id].RatingDelta, hand.Rating);
        }

        // The RTTF export of the reloaded tournament names every player and holds one Game element
        // per match, 3 in all.
        var export = _scope.ServiceProvider.GetRequiredService<IRttfExportService>()
            .Export((await Repository.GetTournamentAsync(tournament.Id, includeParticipants: true, includeMatches: true))!);
        Assert.All(players, p => Assert.Contains(p.Name!, export));
        Assert.Equal(3, System.Text.RegularExpressions.Regex.Count(export, "<Game>"));
    }

    [Fact]
    public async Task Rating_recovery_counts_every_stuck_game_of_a_player()
    {
        var organizer = await TestDatabase.AddPlayerAsync("Organizer");
        var tournament = await CreateAsync(organizer, TournamentType.RoundRobin);
        var players = await RegisterAsync(tournament, 3);
        var games = _scope.ServiceProvider.GetRequiredService<IGameRepository>();
        // Both games with the third player lost their rating calculation.
        var stuck = new[]
        {
            await games.RegisterTournamentGameAsync(players[0].Hands[0], players[2].Hands[0], 3, 0, default, tournament.Id),
            await games.RegisterTournamentGameAsync(players[1].Hands[0], players[2].Hands[0], 1, 3, default, tournament.Id),
        };

        // The timer is run directly on this test's scope rather than on its own schedule. Its
        // scope factory comes from the shared provider.
        await new TournamentRatingRecoveryTimer(_provider.Value.GetRequiredService<IServiceScopeFactory>(), NullLogger<TournamentRatingRecoveryTimer>.Instance)
            .InvokeInternalAsync(_scope.ServiceProvider, CancellationToken.None);

        var rated = new List<GameModel>();
        foreach (var game in stuck)
        {
            rated.Add((await games.GetGameAsync(game.Id))!);
        }
        // Each recovered game now has a nonzero change for the third player, who is the second
        // side of both games.
        Assert.All(rated, g => Assert.NotEqual(0, g.RatingDelta2));
        // Both games are counted once each. players[2] started at 1400, so its hand after recovery
        // is 1400 plus both deltas.
        Assert.Equal(players[2].Hands[0].Rating + rated.Sum(g => g.RatingDelta2), rated[1].PlayerHand2.Rating);
    }

    [Fact]
    public async Task Single_elimination_advances_winners_to_the_final_and_losers_to_third_place()
    {
        var organizer = await TestDatabase.AddPlayerAsync("Organizer");
        var tournament = await CreateAsync(organizer, TournamentType.SingleElimination);
        var players = await RegisterAsync(tournament, 4);
        // Four players give two semi-finals, a final and a third-place match, four matches in all.
        var (_, error, matchesCount, _) = await Service.StartTournamentAsync(tournament.Id, organizer.Id, 2, TournamentType.SingleElimination, null);
        Assert.Null(error);
        Assert.Equal(4, matchesCount);

        var matches = await Repository.GetMatchesAsync(tournament.Id);
        var semis = matches.Where(m => m.Round == 1).ToList();
        Assert.Equal(2, semis.Count);
        // Each semi-final is called to its table; the organizer's score completes it at once, the
        // first side winning.
        Assert.Null((await Service.CallMatchAsync(tournament.Id, semis[0].Id, organizer.Id, 1)).error);
        // Table 1 is held by the first semi, so the second semi is refused there and then called
        // to table 2.
        Assert.Equal(TournamentServiceError.TableOccupied, (await Service.CallMatchAsync(tournament.Id, semis[1].Id, organizer.Id, 1)).error);
        Assert.Null((await Service.CallMatchAsync(tournament.Id, semis[1].Id, organizer.Id, 2)).error);
        foreach (var semi in semis)
        {
            Assert.Null((await Service.SubmitScoreAsync(semi.Id, tournament.Id, organizer.Id, 3, 0, true)).error);
        }

        // Reloaded because the list above was read before any result. The semi winners, the first
        // sides, fill the final and the losers fill the third-place match. Both are compared
        // sorted, since this test does not fix the slot order.
        var final = await Repository.GetMatchAsync(matches.Single(m => m.Bracket == BracketKind.Final).Id);
        var third = await Repository.GetMatchAsync(matches.Single(m => m.Bracket == BracketKind.ThirdPlace).Id);
        Assert.Equal(semis.Select(s => s.Participant1Id).Order(), new[] { final!.Participant1Id, final.Participant2Id }.Order());
        Assert.Equal(semis.Select(s => s.Participant2Id).Order(), new[] { third!.Participant1Id, third.Participant2Id }.Order());
        // Finishing is refused while the final and the third-place match are still open.
        Assert.Equal(TournamentServiceError.OpenMatches, (await Service.FinishTournamentAsync(tournament.Id, organizer.Id, false)).error);
    }

    [Fact]
    public async Task Group_results_build_the_play_off()
    {
        var organizer = await TestDatabase.AddPlayerAsync("Organizer");
        var tournament = await CreateAsync(organizer, TournamentType.Mixed);
        await RegisterAsync(tournament, 8);
        var schema = new TournamentSchema
        {
            Type = TournamentFormatCatalog.GroupsBracket, GroupBy = GroupByMode.Count, GroupCount = 2,
            Advance = 2, Placement = PlacementMode.Third, Sets = 3, SetsGroups = 3, SetsBracket = 3,
        };
        // Eight players in two groups of four give 2 × 6 = 12 group matches.
        var (_, error, matchesCount, groupCount) = await Service.StartTournamentAsync(tournament.Id, organizer.Id, 4, TournamentType.Mixed, schema);
        Assert.Null(error);
        Assert.Equal((12, 2), (matchesCount, groupCount));

        foreach (var match in await Repository.GetMatchesAsync(tournament.Id))
        {
            // Table 1 is free again for each next match once the organizer's final score has
            // completed the previous one.
            Assert.Null((await Service.CallMatchAsync(tournament.Id, match.Id, organizer.Id, 1)).error);
            Assert.Null((await Service.SubmitScoreAsync(match.Id, tournament.Id, organizer.Id, 3, 1, true)).error);
        }

        // Positive rounds are the play-off: two semis holding four distinct players, a final and a
        // third-place match.
        var playOff = (await Repository.GetMatchesAsync(tournament.Id)).Where(m => m.Round > 0).ToList();
        Assert.Equal(4, playOff.Count);
        Assert.Equal(4, playOff.Where(m => m.Round == 1).SelectMany(m => new[] { m.Participant1Id, m.Participant2Id }).Distinct().Count());
    }

    [Fact]
    public async Task Cancelled_tournament_closes_its_matches_and_cannot_be_cancelled_again()
    {
        var organizer = await TestDatabase.AddPlayerAsync("Organizer");
        var tournament = await CreateAsync(organizer, TournamentType.RoundRobin);
        var players = await RegisterAsync(tournament, 3);
        // Withdrawing before the start works once; a second try finds no registration.
        Assert.Null(await Service.CancelRegistrationAsync(tournament.Id, players[2].Id));
        Assert.Equal(TournamentServiceError.NotRegistered, await Service.CancelRegistrationAsync(tournament.Id, players[2].Id));
        // The two remaining players are enough to start.
        Assert.Null((await Service.StartTournamentAsync(tournament.Id, organizer.Id, 1, TournamentType.RoundRobin, null)).error);

        Assert.Null(await Service.CancelTournamentAsync(tournament.Id, organizer.Id));
        // A second cancel is refused, and every match of the cancelled tournament is cancelled
        // too.
        Assert.Equal(TournamentServiceError.AlreadyFinishedOrCancelled, await Service.CancelTournamentAsync(tournament.Id, organizer.Id));
        var cancelled = await Repository.GetTournamentAsync(tournament.Id, includeMatches: true);
        Assert.Equal(TournamentStatus.Cancelled, cancelled!.Status);
        Assert.All(cancelled.Matches, m => Assert.Equal(TournamentMatchStatus.Cancelled, m.Status));
    }
}
