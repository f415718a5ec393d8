/*
 * These tests drive the bot the way Telegram would, by posting updates to the fixture's test
 * endpoints (message, press, join, service, inline) or handing it a raw Update. They then check
 * what the bot sent, read back with bot.MessagesAsync, and what changed in the database, read
 * through TestDatabase.Context. Buttons are pressed by copying a callback string from a message's
 * inline keyboard and sending it with that message's id. Several steps therefore depend on reading
 * the latest bot message first. Group chat ids are negative numbers drawn at random.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using ALDENO.Core;
using ALDENO.Configuration;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Abstractions;
using ALDENO.RatingSystems;
using ALDENO.Services.Abstractions;
using ALDENO.Tests.Data;
using ALDENO.Tests.EndToEnd;
using ALDENO.Types;
using Xunit;

namespace ALDENO.Tests.Actions;

/// <summary>
/// The bot's jobs beside games and tournament play, each through the command and action the program routes
/// to, checked by what the user sees in Telegram and what changed in the database. Every test makes its
/// own users and chats.
/// </summary>
public class BotJobsTests(BotFixture bot) : IClassFixture<BotFixture>
{
    /// <summary>
    /// A new TestUser is built on each access from the configured SuperAdmin id, with language "en"
    /// so the English texts asserted below match.
    /// </summary>
    private TestUser Admin => new(bot.Services.GetRequiredService<BotSettings>().Configuration.SuperAdmin, "Admin", "superadmin", "en");

    [Fact]
    public async Task Top_in_a_group_lists_the_rated_players_of_the_chat()
    {
        var (chat, admin) = await NewChatAsync();
        // Group ids are negative, so -chat.id is positive and % 10000 keeps up to four digits. For
        // example, chat -123456789 gives "Ratedtop6789", which keeps the names of different chats
        // apart.
        var rated = await TestDatabase.AddPlayerAsync($"Ratedtop{-chat.id % 10000}", games: 40, qualificationPoints: 10);
        var newbie = await TestDatabase.AddPlayerAsync($"Newbietop{-chat.id % 10000}");
        // The game is recorded straight through the rating calculator on the test database rather
        // than through the bot.
        var calculator = new RatingCalculator(new EloSystem(1), new GameRepository(NullLoggerFactory.Instance, TestDatabase.ConnectionString, new AldenoConfiguration(), TimeProvider.System));
        // Tying the game to this chat's Telegram id is what lets the chat's /top see it. The rated
        // player registers, and the newbie's confirmation on the next line makes it count.
        var game = await calculator.RegisterGameAsync(rated.Hands[0], newbie.Hands[0], "3:1", new TelegramIds(chat.id, 1));
        await calculator.ConfirmGameAndUpdateRatingAsync(game.Id, newbie.Id);

        await WriteAsync(admin, "/top", chat);

        // LastAsync takes the latest bot message in the chat that was not deleted.
        var text = Text(await LastAsync(chat.id));
        Assert.Contains(rated.Name!, text);
        // An unrated newbie is not ranked.
        Assert.DoesNotContain(newbie.Name!, text);
    }

    [Fact]
    public async Task Myinfo_shows_the_players_card_in_private()
    {
        var user = BotFixture.NewUser("Cardholder");

        await WriteAsync(user, "/myinfo");

        var text = Text(await LastAsync(user.id));
        Assert.Contains("Cardholder", text);
        // 1000 is the rating a fresh player holds, as the rating tests also expect.
        Assert.Contains("1000", text);
    }

    [Fact]
    public async Task Inline_search_finds_a_player_by_name()
    {
        // Players with no games are not searched.
        var found = await TestDatabase.AddPlayerAsync("Quintavius", games: 3);

        // The fixture records the bot's answer to the inline query, fetched next from the fake
        // Telegram server by the query's id.
        var query = await bot.SendAsync("/test/inline", new { from = BotFixture.NewUser("Searcher"), query = "Quintavius" });

        var answer = (await bot.Telegram.GetFromJsonAsync<JsonObject>($"/test/queries/{query.InlineQuery!.Id}"))!;
        // Result ids are player ids as strings.
        Assert.Contains(found.Id.ToString(), answer["results"]!.AsArray().Select(r => (string?)r!["id"]));
    }

    [Fact]
    public async Task Profile_language_is_chosen_from_settings()
    {
        var user = BotFixture.NewUser("Polyglot");
        await WriteAsync(user, "/settings");
        var playerId = await PlayerIdAsync(user.id);
        // /settings can send several messages. Single picks the one whose keyboard has this
        // player's profile-language button and throws if there are none or several.
        var profile = (await BotMessagesAsync(user.id)).Single(m => Buttons(m).Contains($"ShowProfileLanguage_{playerId}"));

        // The first press opens the language list on the same message; the second picks "ru" for
        // the player id embedded in the data.
        await PressAsync(user, user.id, profile, $"ShowProfileLanguage_{playerId}");
        await PressAsync(user, user.id, profile, $"SelectProfileLanguage_{playerId}_ru");

        using var context = TestDatabase.Context();
        Assert.Equal("ru", (await context.Players.SingleAsync(p => p.Id == playerId)).PreferredLanguageCode);
    }

    [Fact]
    public async Task Chat_admin_changes_the_top_size_from_settings()
    {
        var (chat, admin) = await NewChatAsync();
        int chatId;
        using (var context = TestDatabase.Context())
            chatId = (await context.Chats.SingleAsync(c => c.TelegramChatId == chat.id)).Id;
        await WriteAsync(admin, "/settings");
        var list = await LastAsync(admin.id);

        // Each press edits the same settings message, so the same message id is reused for the
        // whole path down to the limit of 30.
        await PressAsync(admin, admin.id, list, $"SelectChat_{chatId}");
        await PressAsync(admin, admin.id, list, $"ShowTopSettings_{chatId}");
        await PressAsync(admin, admin.id, list, $"EditTopLimit_{chatId}_30");

        using var after = TestDatabase.Context();
        Assert.Equal(30, (await after.Chats.SingleAsync(c => c.Id == chatId)).TopLimit);
    }

    [Fact]
    public async Task Settings_offer_no_chat_to_a_player_who_administers_none()
    {
        // A chat with another admin exists, so an empty list shows the stranger is filtered out
        // rather than that no chats exist.
        await NewChatAsync();
        var stranger = BotFixture.NewUser("Stranger");

        await WriteAsync(stranger, "/settings");

        // Buttons yields an empty list when there is no keyboard, so this also passes if the reply
        // has no buttons at all.
        Assert.DoesNotContain(Buttons(await LastAsync(stranger.id)), data => data.StartsWith("SelectChat_"));
    }

    [Fact]
    public async Task Bot_added_to_a_group_stores_the_chat_with_its_creator_as_admin()
    {
        var (chat, founder) = await NewChatAsync();

        using var context = TestDatabase.Context();
        var stored = await context.Chats.Include(c => c.Admins).SingleAsync(c => c.TelegramChatId == chat.id);
        Assert.Equal(chat.title, stored.Name);
        // Sequence equality: exactly one admin, the founder.
        Assert.Equal([founder.id], stored.Admins.Select(a => a.TelegramUserId));

        // Telegram also tells the bot it became a member: that links the chat with a welcome.
        var botUser = new User { Id = bot.Services.GetRequiredService<ITelegramBotClient>().BotId, IsBot = true, FirstName = "ALDENO" };
        // The update goes straight to the handler. It reports the bot moving from left to member,
        // sent by the founder.
        await bot.HandleAsync(new Update
        {
            MyChatMember = new ChatMemberUpdated
            {
                Chat = new Chat { Id = chat.id, Type = ChatType.Supergroup, Title = chat.title },
                From = new User { Id = founder.id, FirstName = founder.first_name },
                OldChatMember = new ChatMemberLeft { User = botUser },
                NewChatMember = new ChatMemberMember { User = botUser },
            }
        });
        // The expected welcome is the default text of the translation base.
        Assert.Contains(await BotMessagesAsync(chat.id), m => Text(m) == new ALDENO.Translations.TranslationBase().Chat_bot_linked);
    }

    [Fact]
    public async Task Chat_and_player_locations_rank_the_chats_by_distance()
    {
        // A random spot, so chats of earlier runs stay far.
        var (latitude, longitude) = (Random.Shared.Next(-60, 60) + 0.5, Random.Shared.Next(-170, 170) + 0.5);
        var chatIds = new List<int>();
        var calculator = new RatingCalculator(new EloSystem(1), new GameRepository(NullLoggerFactory.Instance, TestDatabase.ConnectionString, new AldenoConfiguration(), TimeProvider.System));
        // The first chat sits 0.5° of latitude from the player's spot (about 55 km), the second
        // 0.01° (about 1 km), so the second must rank nearer.
        foreach (var shift in new[] { 0.5, 0.01 })
        {
            var (chat, admin) = await NewChatAsync();
            int chatId;
            using (var context = TestDatabase.Context())
                chatId = (await context.Chats.SingleAsync(c => c.TelegramChatId == chat.id)).Id;
            chatIds.Add(chatId);
            var players = new[] { await TestDatabase.AddPlayerAsync("Local"), await TestDatabase.AddPlayerAsync("Local") };
            await calculator.ConfirmGameAndUpdateRatingAsync((await calculator.RegisterGameAsync(players[0].Hands[0], players[1].Hands[0], "3:1", new TelegramIds(chat.id, 1))).Id, players[1].Id);

            await WriteAsync(admin, "/settings");
            var list = await LastAsync(admin.id);
            await PressAsync(admin, admin.id, list, $"SelectChat_{chatId}");
            await PressAsync(admin, admin.id, list, $"AskLocation_{chatId}");
            // The location is sent as a reply to the bot's question after AskLocation.
            await SendLocationAsync(admin, latitude + shift, longitude);

            // Once the location is saved, the bot shows the chat card, which counts the one admin.
            Assert.Contains("👮 Admins in the bot: 1", Text(await LastAsync(admin.id)));
        }

        var player = BotFixture.NewUser("Traveller");
        await WriteAsync(player, "/location");
        await SendLocationAsync(player, latitude, longitude);

        var buttons = Buttons(await LastAsync(player.id));
        // The near chat's button must be found, and its index must come before the far one's. If
        // the far button were missing, IndexOf returns -1 and near < -1 fails.
        Assert.True(buttons.IndexOf($"selectChatTopInterval_{chatIds[1]}_1") is >= 0 and var near
            && near < buttons.IndexOf($"selectChatTopInterval_{chatIds[0]}_1"));
        using var after = TestDatabase.Context();
        Assert.NotNull((await after.Players.SingleAsync(p => p.TelegramUserId == player.id)).Location);
    }

    [Fact]
    public async Task Group_created_renamed_and_migrated_stays_one_chat()
    {
        var founder = BotFixture.NewUser("Founder");
        var group = new TestChat(-Random.Shared.NextInt64(1_000_000, 1_000_000_000), "group", "Small club");
        // Supergroup ids are far more negative than those of basic groups; this one lies below
        // -1,000,000,000,000.
        var supergroupId = -1_000_000_000_000 - Random.Shared.NextInt64(1_000_000, 1_000_000_000);

        // The order matters: created, then renamed, then migrated. The migration must carry the
        // row, with its new title, over to the supergroup id and leave no row under the old id.
        await bot.SendAsync("/test/service", new { chat = group, from = founder, group_chat_created = true });
        await bot.SendAsync("/test/service", new { chat = group, from = founder, new_chat_title = "Big club" });
        await bot.SendAsync("/test/service", new { chat = group, from = founder, migrate_to_chat_id = supergroupId });

        using var context = TestDatabase.Context();
        var chat = await context.Chats.SingleAsync(c => c.TelegramChatId == supergroupId);
        Assert.Equal("Big club", chat.Name);
        Assert.False(await context.Chats.AnyAsync(c => c.TelegramChatId == group.id));
    }

    [Fact]
    public async Task Broadcast_reaches_the_chats_of_the_chosen_language()
    {
        var (chat, _) = await NewChatAsync();
        // The chat's language is set through the service, taken from a fresh scope.
        await Service<IChatService>().UpdateChatSettingsAsync(chat.id, languageCode: "ka");

        await WriteAsync(Admin, "/broadcast");
        // The broadcast text is a reply to the bot's prompt, so its message id comes from the
        // admin's latest bot message.
        await WriteAsync(Admin, "Tournament on Sunday", replyTo: (long)(await LastAsync(Admin.id))["message_id"]!);
        var confirmation = await LastAsync(Admin.id);
        // Back from one language to "All", which is a choice of its own, then on to Georgian; each
        // choice is marked on its button.
        foreach (var data in new[] { "ChangeLanguage_en", "ChangeLanguage_", "ChangeLanguage_ka" })
        {
            await PressAsync(Admin, Admin.id, confirmation, data);
            // Each press edits the confirmation in place, so the message is read again by its id
            // to see the current keyboard.
            var keyboard = (await BotMessagesAsync(Admin.id)).Single(m => (long)m["message_id"]! == (long)confirmation["message_id"]!)["reply_markup"]!;
            // All keyboard rows are flattened and the one button with this data is found. Its
            // label must begin with the check mark.
            Assert.StartsWith("✅", (string?)keyboard["inline_keyboard"]!.AsArray().SelectMany(row => row!.AsArray()).Single(b => (string?)b!["callback_data"] == data)!["text"]);
        }
        await PressAsync(Admin, Admin.id, confirmation, "BroadcastConfirmed");

        Assert.Contains(await BotMessagesAsync(chat.id), m => Text(m) == "Tournament on Sunday");
    }

    [Fact]
    public async Task Super_admin_merges_two_players()
    {
        var first = await TestDatabase.AddPlayerAsync("Mergeone");
        var second = await TestDatabase.AddPlayerAsync("Mergetwo");

        await WriteAsync(Admin, $"/merge {first.Id} {second.Id}");
        // /merge with two player ids only asks for confirmation; the merge happens on pressing
        // MergeConfirmed on that question.
        await PressAsync(Admin, Admin.id, await LastAsync(Admin.id), "MergeConfirmed");

        Assert.StartsWith("✅ Merged into", Text(await LastAsync(Admin.id)));
        using var context = TestDatabase.Context();
        // Of the two ids, one row remains, so the other player was removed.
        Assert.Equal(1, await context.Players.CountAsync(p => p.Id == first.Id || p.Id == second.Id));
    }

    [Fact]
    public async Task Admin_commands_are_refused_to_other_users()
    {
        var user = BotFixture.NewUser("Intruder");
        var first = await TestDatabase.AddPlayerAsync("Keepone");
        var second = await TestDatabase.AddPlayerAsync("Keeptwo");

        await WriteAsync(user, $"/merge {first.Id} {second.Id}");

        Assert.Equal("You are not allowed to use this command.", Text(await LastAsync(user.id)));
        using var context = TestDatabase.Context();
        // Both players still exist, so the refused command changed nothing.
        Assert.Equal(2, await context.Players.CountAsync(p => p.Id == first.Id || p.Id == second.Id));
    }

    [Fact]
    public async Task Status_shows_the_system_state_to_the_super_admin()
    {
        await WriteAsync(Admin, "/status");

        var text = Text(await LastAsync(Admin.id));
        Assert.StartsWith("System status", text);
        Assert.Contains("Database:", text);
    }

    [Fact]
    public async Task Tournament_creation_dialog_takes_one_answer_per_reply()
    {
        var organizer = BotFixture.NewUser("Organizer");
        // The Guid keeps the name unique for SingleAsync. The <, > and & in it must come back as
        // written in the info message below.
        var name = $"Cup <{Guid.NewGuid():N}> & Co";

        await WriteAsync(organizer, $"/tournament create {name}");
        foreach (var answer in new[] { "1", "2", "3" })
        {
            // Each answer replies to the bot's latest question. The three replies lead to the
            // type, format and sets asserted below.
            await WriteAsync(organizer, answer, replyTo: (long)(await LastAsync(organizer.id))["message_id"]!);
        }

        Assert.StartsWith("✅ Tournament", Text(await LastAsync(organizer.id)));
        using var context = TestDatabase.Context();
        var tournament = await context.Tournaments.SingleAsync(t => t.Name == name);
        // The cast matches the nullable tournament type and byte set count, so the tuples compare
        // equal.
        Assert.Equal(((TournamentType?)TournamentType.RoundRobin, false, (byte)3), (tournament.TournamentType, tournament.IsOneDayFormat, tournament.SetsInMatch));
        await WriteAsync(organizer, $"/tournament info {tournament.Id}");
        Assert.StartsWith($"🏓 {name}", Text(await LastAsync(organizer.id)));
    }

    [Fact]
    public async Task Website_login_is_confirmed_with_the_button()
    {
        var user = BotFixture.NewUser("Websurfer");
        var token = Guid.NewGuid();

        // A /start deep link carrying the token; the bot replies with a button that repeats the
        // token.
        await WriteAsync(user, $"/start UserToken_{token}");
        await PressAsync(user, user.id, await LastAsync(user.id), $"ConfirmAuthentication_{token}");

        Assert.Contains("You are logged in", Text(await LastAsync(user.id)));
        // The token now resolves to the same player as the Telegram user.
        var player = await Service<IPlayerService>().GetPlayerByTelegramTokenAsync(token);
        Assert.Equal(await PlayerIdAsync(user.id), player.Id);
    }

    /// <summary>
    /// A group its founder (the Telegram creator, who has written to the bot in private) added the bot
    /// to.
    /// </summary>
    private async Task<(TestChat Chat, TestUser Admin)> NewChatAsync()
    {
        // The title holds angle brackets, and the same id range as basic groups is used here for a
        // supergroup.
        var chat = new TestChat(-Random.Shared.NextInt64(1_000_000, 1_000_000_000), "supergroup", $"Club <{Random.Shared.Next(100000)}>");
        var admin = BotFixture.NewUser("Founder");
        await WriteAsync(admin, "/start");
        // The fixture's bot id identifies the member added, so the bot sees itself joining.
        var botUser = new { id = bot.Services.GetRequiredService<ITelegramBotClient>().BotId, is_bot = true, first_name = "ALDENO", username = "tt_rating_dev_bot" };
        await bot.SendAsync("/test/join", new { chat, from = admin, member = botUser });
        return (chat, admin);
    }

    /// <summary>
    /// Each call resolves from a new scope, so scoped services can be taken outside a request.
    /// </summary>
    private T Service<T>() where T : notnull => bot.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>A user writes in the chat; no chat means the user's private chat with the bot.</summary>
    private Task WriteAsync(TestUser from, string text, TestChat? chat = null, long? replyTo = null) =>
        bot.SendAsync("/test/message", new { chat, from, text, reply_to_message_id = replyTo });

    /// <summary>A user answers the bot's last question in private with a location.</summary>
    private async Task SendLocationAsync(TestUser from, double latitude, double longitude) =>
        await bot.SendAsync("/test/message", new { from, location = new { latitude, longitude }, reply_to_message_id = (long)(await LastAsync(from.id))["message_id"]! });

    /// <summary>
    /// A button press names the message by chat and message id and sends the callback data as
    /// given.
    /// </summary>
    private Task PressAsync(TestUser from, long chatId, JsonNode message, string data) =>
        bot.SendAsync("/test/press", new { chat_id = chatId, message_id = (long)message["message_id"]!, from, data });

    /// <summary>What the bot sent in the chat and did not delete.</summary>
    private async Task<List<JsonNode>> BotMessagesAsync(long chatId) =>
        (await bot.MessagesAsync(chatId)).Where(m => m!["deleted"] is null).Select(m => m!).ToList();

    /// <summary>
    /// Last throws when the bot has sent nothing visible in the chat.
    /// </summary>
    private async Task<JsonNode> LastAsync(long chatId) => (await BotMessagesAsync(chatId)).Last();

    /// <summary>
    /// Messages without text, such as locations or photos, read as an empty string.
    /// </summary>
    private static string Text(JsonNode message) => (string?)message["text"] ?? "";

    /// <summary>
    /// Only buttons with callback data are kept; OfType drops those without it. A message with no
    /// keyboard yields an empty list.
    /// </summary>
    private static List<string> Buttons(JsonNode message) =>
        message["reply_markup"]?["inline_keyboard"]?.AsArray().SelectMany(row => row!.AsArray())
            .Select(button => (string?)button!["callback_data"]).OfType<string>().ToList() ?? [];

    private static async Task<int> PlayerIdAsync(long telegramUserId)
    {
        using var context = TestDatabase.Context();
        // SingleAsync throws if the user never became a player, which makes a test fail early.
        return (await context.Players.SingleAsync(p => p.TelegramUserId == telegramUserId)).Id;
    }
}
