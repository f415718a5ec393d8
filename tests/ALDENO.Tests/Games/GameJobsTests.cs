using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Telegram.Bot;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Tests.Data;
using ALDENO.Tests.EndToEnd;
using ALDENO.Timers;
using ALDENO.Types;
using Xunit;

namespace ALDENO.Tests.Games;

/// <summary>
/// Recording, confirming, reverting and force-confirming games as players do it in a group chat,
/// through the start's DI graph and the Telegram stand-in.
/// </summary>
public class GameJobsTests(BotFixture bot) : IClassFixture<BotFixture>
{
    private readonly long _chatId = -Random.Shared.NextInt64(1_000_000, 1_000_000_000);
    private readonly TestUser _alice = BotFixture.NewUser("Alice");
    private readonly TestUser _bob = BotFixture.NewUser("Bob");

    /// <summary>
    /// Alice owns the group and adds the bot; Bob writes there and to the bot in private.
    /// </summary>
    private async Task SetUpAsync()
    {
        // The bot as a chat member, with the id its client learned from the GetMe call in the
        // fixture.
        var botUser = new { id = bot.Services.GetRequiredService<ITelegramBotClient>().BotId, is_bot = true, first_name = "ALDENO", username = "tt_rating_dev_bot" };
        await bot.PostAsync("/test/message", new { chat = Chat, from = _alice, text = "Hello" });
        await bot.PostAsync("/test/admin", new { chat_id = _chatId, user_id = _alice.id, status = "creator" });
        await bot.SendAsync("/test/join", new { chat = Chat, from = _alice, member = botUser });
        await bot.SendAsync("/test/message", new { chat = Chat, from = _bob, text = "Hello" });
        // Without a chat the message is private; Bob's private chat id is his user id, which is
        // where the bot's private cards to him are read from.
        await bot.SendAsync("/test/message", new { from = _bob, text = "/start" });
    }

    private object Chat => new { id = _chatId, type = "supergroup", title = "Club" };

    /// <summary>
    /// replyTo is the card's message id, which /revert and /forceconfirm use to find the game they
    /// act on.
    /// </summary>
    private Task SayAsync(TestUser from, string text, long? replyTo = null) =>
        bot.SendAsync("/test/message", new { chat = Chat, from, text, reply_to_message_id = replyTo });

    /// <summary>
    /// Presses the button on the bot's message and returns the answer the user sees.
    /// </summary>
    private async Task<string?> PressAsync(TestUser from, long messageId, string data)
    {
        var update = await bot.SendAsync("/test/press", new { chat_id = _chatId, message_id = messageId, from, data });
        return (string?)(await bot.Telegram.GetFromJsonAsync<JsonObject>($"/test/queries/{update.CallbackQuery!.Id}"))!["text"];
    }

    private async Task<JsonNode> LastBotMessageAsync(long chatId) =>
        (await bot.MessagesAsync(chatId)).Last(m => m!["deleted"] is null)!;

    private async Task<string> LastTextAsync() => (string)(await LastBotMessageAsync(_chatId))["text"]!;

    /// <summary>
    /// Flattens the inline keyboard's rows into their callback data in order, and gives an empty
    /// list when the message has no keyboard.
    /// </summary>
    private static IEnumerable<string?> Buttons(JsonNode message) =>
        message["reply_markup"]?["inline_keyboard"]?.AsArray().SelectMany(row => row!.AsArray())
            .Select(button => (string?)button!["callback_data"]) ?? [];

    /// <summary>
    /// A game is found by the chat id and its card's message id, the same pair the bot stores when
    /// it posts the card.
    /// </summary>
    private async Task<GameModel?> GameAsync(long cardId) =>
        await bot.Services.CreateScope().ServiceProvider.GetRequiredService<IGameRepository>()
            .GetGameAsync(new TelegramIds(_chatId, (int)cardId));

    /// <summary>
    /// Alice records 3:1 against Bob; returns the chat card's id.
    /// </summary>
    private async Task<long> RecordAsync()
    {
        await SayAsync(_alice, $"/new @{_bob.username} 3:1");
        // The card is the bot's last live message in the group after Alice's command.
        return (long)(await LastBotMessageAsync(_chatId))["message_id"]!;
    }

    /// <summary>
    /// Moves the game's submit date back by the given time.
    /// </summary>
    private async Task MoveBackAsync(long cardId, TimeSpan time)
    {
        // Uses a context of its own, so the edited submit date is saved before the bot reads the
        // game in the next request.
        var gameId = (await GameAsync(cardId))!.Id;
        using var context = TestDatabase.Context();
        var game = await context.Games.SingleAsync(g => g.Id == gameId);
        // Subtracting makes the game look older, which pushes it past the confirmation or reminder
        // limits without waiting.
        game.SubmitDate -= time;
        await context.SaveChangesAsync();
    }

    [Fact]
    public async Task New_game_is_posted_for_confirmation_in_chat_and_to_the_opponent()
    {
        await SetUpAsync();
        var cardId = await RecordAsync();

        var card = await LastBotMessageAsync(_chatId);
        Assert.StartsWith("🏓 New game result:", (string)card["text"]!);
        Assert.Contains(": 3:1.", (string)card["text"]!);
        Assert.Equal(["MatchConfirmed", "MatchDiscarded"], Buttons(card));
        var game = await GameAsync(cardId);
        Assert.NotNull(game);
        Assert.Equal((_alice.id, _bob.id), (game.PlayerHand1.TelegramUserId, game.PlayerHand2.TelegramUserId));
        // Recording the game counts as Alice's confirmation, so only Bob's is missing.
        Assert.Equal((3m, 1m, true, false), (game.Score1, game.Score2, game.IsConfirmed1, game.IsConfirmed2));

        var privateCard = await LastBotMessageAsync(_bob.id);
        Assert.StartsWith("🏓 New game results:", (string)privateCard["text"]!);
        // The private card to Bob carries the buttons that act on all his games rather than on one
        // game.
        Assert.Equal(["MatchConfirmedAll", "MatchDiscardedAll"], Buttons(privateCard));
    }

    [Fact]
    public async Task New_game_against_a_user_the_bot_has_not_met_is_posted()
    {
        await SetUpAsync();
        var stranger = BotFixture.NewUser("Stranger");

        await SayAsync(_alice, $"/new @{stranger.username} 3:1");

        var card = await LastBotMessageAsync(_chatId);
        // The opponent is named by the username in the command even though the bot has no record
        // of that user.
        Assert.Contains($"@{stranger.username}: 3:1.", (string)card["text"]!);
        Assert.Equal(["MatchConfirmed", "MatchDiscarded"], Buttons(card));
    }

    [Fact]
    public async Task Game_past_the_confirmation_time_is_not_confirmed()
    {
        await SetUpAsync();
        var cardId = await RecordAsync();
        // One minute past ConfirmTimeout, so a press now finds the time to confirm has run out.
        await MoveBackAsync(cardId, bot.Services.GetRequiredService<BotSettings>().Configuration.ConfirmTimeout + TimeSpan.FromMinutes(1));

        Assert.Equal("The time to confirm this game has run out.", await PressAsync(_bob, cardId, "MatchConfirmed"));

        var expired = (await GameAsync(cardId))!;
        Assert.False(expired.IsConfirmed());
        // The game is discarded instead of confirmed, so both ratings stay at the starting 1000.
        Assert.Equal((1000, 1000), (expired.PlayerHand1.Rating, expired.PlayerHand2.Rating));
        Assert.StartsWith("The game result was discarded", await LastTextAsync());
    }

    [Fact]
    public async Task Unconfirmed_game_is_reminded_to_the_opponent_in_private()
    {
        await SetUpAsync();
        var cardId = await RecordAsync();
        await MoveBackAsync(cardId, bot.Services.GetRequiredService<BotSettings>().Configuration.ConfirmReminderInterval + TimeSpan.FromMinutes(1));

        using var scope = bot.Services.CreateScope();
        // Called by hand because the fixture removes the hosted services that would run the timer.
        await new ReminderTimer(bot.Services.GetRequiredService<IServiceScopeFactory>(), NullLogger<ReminderTimer>.Instance)
            .InvokeInternalAsync(scope.ServiceProvider, CancellationToken.None);

        Assert.StartsWith("⏰ Please confirm or discard the game result.", (string)(await LastBotMessageAsync(_bob.id))["text"]!);
        // The test expects the counter at 2 after this single run of the timer.
        Assert.Equal(2, (await GameAsync(cardId))!.ReminderAttempts);
    }

    [Fact]
    public async Task Whois_and_the_history_link_show_the_players_games()
    {
        await SetUpAsync();
        var cardId = await RecordAsync();
        await PressAsync(_bob, cardId, "MatchConfirmed");

        await SayAsync(_alice, $"/whois @{_bob.username}");
        // Bob lost 3:1 from 1000, so the confirmed game takes him to 966; the invisible marks
        // around his name are left-to-right marks.
        Assert.StartsWith($"\u200eBob\u200e (@{_bob.username}): 966 TT rating", await LastTextAsync());

        // A /start with the MyInfo_ payload and Bob's hand id is the history link, answered in
        // Alice's private chat with the same summary.
        await bot.SendAsync("/test/message", new { from = _alice, text = $"/start MyInfo_{(await GameAsync(cardId))!.PlayerHand2Id}" });
        Assert.StartsWith($"\u200eBob\u200e (@{_bob.username}): 966 TT rating", (string)(await LastBotMessageAsync(_alice.id))["text"]!);
    }

    [Fact]
    public async Task Several_games_in_one_message_share_one_card_and_unrecognised_lines_are_listed()
    {
        await SetUpAsync();
        // The third line names no opponent, so it is listed as unrecognised, while the two valid
        // games go onto one card.
        await SayAsync(_alice, $"/new @{_bob.username} 3:1\n/new @{_bob.username} 2:3\n/new 3:1");

        var card = await LastBotMessageAsync(_chatId);
        Assert.Contains("/new 3:1", (string)card["text"]!);
        // A card holding several games gets the buttons that act on all of them.
        Assert.Equal(["MatchConfirmedAll", "MatchDiscardedAll"], Buttons(card));
        var games = await bot.Services.CreateScope().ServiceProvider.GetRequiredService<IGameRepository>()
            .GetAllGamesAsync(new TelegramIds(_chatId, (int)(long)card["message_id"]!));
        Assert.Equal([(3m, 1m), (2m, 3m)], games.Select(g => (g.Score1, g.Score2)));
    }

    [Fact]
    public async Task New_game_is_refused_in_private_with_oneself_over_the_daily_limit_and_asks_what_is_missing()
    {
        await SetUpAsync();
        // With no chat the command comes from Alice's private chat, where games are refused.
        await bot.SendAsync("/test/message", new { from = _alice, text = $"/new @{_bob.username} 3:1" });
        Assert.StartsWith("Games are recorded in a group chat", (string)(await LastBotMessageAsync(_alice.id))["text"]!);
        await SayAsync(_alice, $"/new @{_alice.username} 3:1");
        Assert.Equal("You can't play with yourself.", await LastTextAsync());

        // The opponent and the score are asked for; an answer naming nobody or a set's points is asked
        // again.
        await SayAsync(_alice, "/new");
        Assert.StartsWith("Who was your opponent?", await LastTextAsync());
        await SayAsync(_alice, "nobody");
        Assert.StartsWith("I couldn't recognise the opponent", await LastTextAsync());
        await SayAsync(_alice, $"@{_bob.username}");
        Assert.StartsWith("What was the score?", await LastTextAsync());
        await SayAsync(_alice, "11:5");
        // 11:5 looks like the points of a single set rather than a match score, so the bot asks
        // again.
        Assert.StartsWith("This score looks unlikely", await LastTextAsync());
        await SayAsync(_alice, "3:0");
        var card = await LastBotMessageAsync(_chatId);
        // The answered score creates the game and posts its card in the group.
        Assert.Equal(0m, (await GameAsync((long)card["message_id"]!))!.Score2);

        // 50 points a day at most: with 48 already scored, 3 more are refused.
        var services = bot.Services.CreateScope().ServiceProvider;
        var database = services.GetRequiredService<IDbService>();
        var alice = await database.GetOrCreatePlayerHandAsync(_alice.username, HandType.Main);
        var bob = await database.GetOrCreatePlayerHandAsync(_bob.username, HandType.Main);
        // Registered straight through the repository, bypassing the chat; its 45 points plus the
        // earlier 3:0 give the 48 of the comment above.
        await services.GetRequiredService<IGameRepository>().RegisterNewUnconfirmedGameAsync(alice, bob, 45, 0, true, false);
        await RecordAsync();
        Assert.Equal("The daily limit of games between these players has been reached.", await LastTextAsync());
    }

    [Fact]
    public async Task Only_the_opponent_discards_the_game()
    {
        await SetUpAsync();
        var cardId = await RecordAsync();

        // Carol is neither player, so her press is refused and the game stays as it was.
        Assert.StartsWith("Only the opponent", await PressAsync(BotFixture.NewUser("Carol"), cardId, "MatchDiscarded"));
        Assert.False((await GameAsync(cardId))!.IsDiscarded());

        Assert.Equal("The game result was discarded.", await PressAsync(_bob, cardId, "MatchDiscarded"));
        Assert.True((await GameAsync(cardId))!.IsDiscarded());
        var card = (await bot.MessagesAsync(_chatId)).Single(m => (long)m!["message_id"]! == cardId)!;
        // The discarded card is edited to drop its buttons.
        Assert.Empty(Buttons(card));
    }

    [Fact]
    public async Task Chat_admin_reverts_a_confirmed_game_within_the_timeout()
    {
        await SetUpAsync();
        var cardId = await RecordAsync();
        await PressAsync(_bob, cardId, "MatchConfirmed");
        // Bob's confirmation applies the result, so the winner's rating rises above 1000.
        Assert.True((await GameAsync(cardId))!.PlayerHand1.Rating > 1000);

        await SayAsync(_bob, "/revert", cardId);
        Assert.Equal("You are not allowed to use this command.", await LastTextAsync());

        var configuration = bot.Services.GetRequiredService<BotSettings>().Configuration;
        // The configuration object is shared by every test in the class; finally puts 30 back even
        // if the assertion fails.
        configuration.RevertTimeoutDays = 0;
        try
        {
            await SayAsync(_alice, "/revert", cardId);
            Assert.Equal("Games older than 0 days can't be cancelled.", await LastTextAsync());
        }
        finally
        {
            configuration.RevertTimeoutDays = 30;
        }

        await SayAsync(_alice, "/revert", cardId);
        var selection = await LastBotMessageAsync(_chatId);
        // /revert answers with a list of games and a button to revert all of them.
        Assert.Contains("RevertAll", Buttons(selection));
        // Selecting a game edits the list and keeps its text formatted.
        await PressAsync(_alice, (long)selection["message_id"]!, $"SelectGameRevert_{(await GameAsync(cardId))!.Id}");
        Assert.DoesNotContain("<a href", await LastTextAsync());
        await PressAsync(_alice, (long)selection["message_id"]!, "RevertAll");

        var game = (await GameAsync(cardId))!;
        Assert.True(game.IsDiscarded());
        // Reverting the confirmed game restores both ratings to 1000.
        Assert.Equal((1000, 1000), (game.PlayerHand1.Rating, game.PlayerHand2.Rating));
        Assert.StartsWith("↩️ The game was cancelled", await LastTextAsync());
    }

    [Fact]
    public async Task Super_admin_force_confirms_an_unconfirmed_game()
    {
        await SetUpAsync();
        var cardId = await RecordAsync();

        await SayAsync(_alice, "/forceconfirm", cardId);
        // Owning the group is not enough; only the SuperAdmin id from the configuration may
        // force-confirm.
        Assert.Equal("You are not allowed to use this command.", await LastTextAsync());

        // A user whose id is the configured SuperAdmin; the other fields only shape the message.
        var admin = new TestUser(bot.Services.GetRequiredService<BotSettings>().Configuration.SuperAdmin, "Admin", "aldeno_admin", "en");
        await SayAsync(admin, "/forceconfirm", cardId);
        var prompt = await LastBotMessageAsync(_chatId);
        Assert.Equal(["ForceConfirmed", "ForceDiscarded"], Buttons(prompt));
        await PressAsync(admin, (long)prompt["message_id"]!, "ForceConfirmed");

        Assert.True((await GameAsync(cardId))!.IsConfirmed());
        Assert.StartsWith("The games were confirmed by the admin", await LastTextAsync());
    }
}
