/*
 * Runs the tournament import action end to end. The test starts its own Telegram Bot API server
 * and builds a service container the way the app does, with RTTF pointed at the fixture's site. A
 * group owner then imports the same tournament twice. The tests check what is stored after both
 * runs (the tournament, its games and the member's rating) and the bot's answer to a second import
 * of an unfinished tournament.
 */
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.DataProviders.Models;
using ALDENO.DI;
using ALDENO.ExternalRatings.Abstractions;
using ALDENO.Tests.Data;
using ALDENO.Types;
using TelegramBotApi;
using ALDENO.Tests.Services;
using Xunit;

namespace ALDENO.Tests.Rttf;

/// <summary>
/// Tests in the "RTTF" collection share one RttfSiteFixture and xUnit runs them one after another.
/// This matters because they all reset and relink the same RTTF ids in the shared database.
/// </summary>
[Collection("RTTF")]
public class RttfImportTests(RttfSiteFixture site)
{
    [Fact]
    public async Task Import_stores_the_tournament_and_rates_its_games_once()
    {
        // Tournament 5001 is completed on the site.
        var (link, _, member) = await ImportTwiceAsync(5001);

        await using (var context = TestDatabase.Context())
        {
            var tournament = await context.ExternalTournaments.SingleAsync(t => t.Link == link);
            Assert.True(tournament.IsFinished);
            Assert.NotNull(tournament.TelegramMessageId);
            // Games with the member are imported; the walkover and the game of two external players aren't.
            var games = await context.Games.Where(g => g.ExternalTournamentId == tournament.Id).ToListAsync();
            // The site lists five games. One is a walkover and one is between two players not in
            // the database, which leaves three.
            Assert.Equal(3, games.Count);
            Assert.All(games, g => Assert.NotNull(g.ConfirmDate));
            var hand = await context.Hands.SingleAsync(h => h.PlayerId == member.Id && h.HandType == HandType.Main);
            // Three games rather than six, so the second import did not rate the games again.
            Assert.Equal(3, hand.Games);
            // The rating moved away from the starting 1000, so the games were rated.
            Assert.NotEqual(1000, hand.Rating);
        }
    }

    [Fact]
    public async Task Unfinished_tournament_imported_again_is_answered_with_its_post()
    {
        // The last answer is the one to the second import.
        var (_, answers, _) = await ImportTwiceAsync(5003);

        Assert.Contains("this tournament is already imported and will be updated when it ends: https://t.me/c/", answers[^1]);
    }

    /// <summary>
    /// A chat admin imports the stand-in's tournament twice in a group; returns the tournament's
    /// link, the texts the bot answered in the group and the member who plays in it.
    /// </summary>
    private async Task<(string Link, List<string> Answers, PlayerModel Member)> ImportTwiceAsync(int rttfTournamentId)
    {
        // A Telegram server of its own for each call, separate from BotFixture's.
        var telegramUrl = $"http://localhost:{FreePort.Next()}";
        await using var telegram = TelegramBotApiServer.Build(["--urls", telegramUrl]);
        await telegram.StartAsync();
        // A random id below -1000000000000, so each run gets a group of its own.
        var chatId = -1000000000000 - Random.Shared.Next(1_000_000);
        var owner = new PlayerModel { TelegramUserId = 7_000_000 + Random.Shared.Next(1_000_000), Name = "Organizer" };
        // The member is linked to RTTF id 101, a player in the tournament, and is confirmed, so
        // games involving that id are imported for them.
        var member = new PlayerModel { TelegramUserId = owner.TelegramUserId + 1, Name = "Ivan", RttfUserId = 101, IsRttfProfileConfirmed = true };
        await using (var context = TestDatabase.Context())
        {
            // Clears ids 101–104 from other members first, so this member is the only one holding
            // 101.
            await RttfSiteFixture.ReleaseRttfIdsAsync(context);
            context.Chats.Add(new ChatModel { TelegramChatId = chatId, Name = "Import", UpdateDate = DateTime.UtcNow });
            context.Players.AddRange(owner, member);
            await context.SaveChangesAsync();
        }

        using var http = new HttpClient();
        // Posts the /import into the group on the Telegram server, so the server knows the chat
        // and the owner before the action answers there.
        await http.PostAsJsonAsync($"{telegramUrl}/test/message", new
        {
            chat = new { id = chatId, type = "supergroup", title = "Import" },
            from = new { id = owner.TelegramUserId, first_name = "Organizer" },
            text = "/import"
        });
        // FirebaseSdkServices reads its credential file at registration; the FCM stand-in's script
        // writes one.
        var credentials = Path.Combine(AppContext.BaseDirectory, "firebase-adminsdk-credentials.json");
        // The credential file is written once and then reused by later runs in the same output
        // folder.
        if (!File.Exists(credentials))
        {
            // Walks five levels up from the build output to the repository's stubs folder.
            var script = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Fcm/make-credentials.sh"));
            await System.Diagnostics.Process.Start("bash", [script, credentials])!.WaitForExitAsync();
        }

        // The in-memory values are added after appsettings.json, so they override it.
        var configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:Default"] = TestDatabase.ConnectionString,
                ["TelegramBotApiUrl"] = telegramUrl,
                // The stand-in's tournament is months old.
                ["AldenoConfiguration:TournamentImportTimeout"] = "3650.00:00:00",
                ["RTTF:BaseAddress"] = site.BaseAddress,
            }).Build();
        await using var services = new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(configuration)
            .AddCoreServices(configuration).AddActions(configuration).BuildServiceProvider();
        // The link is built on AbstractRttfProvider.BaseUri, not on the fixture's address; loading
        // goes through the RTTF:BaseAddress setting.
        var link = AbstractRttfProvider.BaseUri + $"tournaments/{rttfTournamentId}";

        // Two runs, each in its own scope with its own action, as two separate /import commands
        // would be.
        for (var i = 0; i < 2; i++)
        {
            var message = new Message
            {
                Id = 100 + i,
                Date = DateTime.UtcNow,
                Chat = new Chat { Id = chatId, Type = ChatType.Supergroup, Title = "Import" },
                From = new User { Id = owner.TelegramUserId.Value, FirstName = "Organizer" },
                Text = "/import " + link
            };
            var model = new ImportCommandData { Command = message.Text, InitiatorId = owner.TelegramUserId.Value };
            // The games tab query string is kept here; the tournament provider normalizes the URI
            // and drops it.
            model.TrySetUri(link + "?tab=games");
            await using var scope = services.CreateAsyncScope();
            var action = scope.ServiceProvider.GetRequiredService<IImportAction>();
            await action.ImportTournamentAsync(message, owner, model, CancellationToken.None);
            // The action is disposed before the next run starts.
            await ((IAsyncDisposable)action).DisposeAsync();
        }

        // Read after both runs, so the list holds the answers to both imports in order.
        var answers = (await http.GetFromJsonAsync<System.Text.Json.Nodes.JsonArray>($"{telegramUrl}/test/chats/{chatId}/messages"))!;
        return (link, answers.Select(m => (string)m!["text"]!).ToList(), member);
    }
}
