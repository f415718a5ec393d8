/*
 * End-to-end tests that drive the bot through BotFixture. A user action is posted to the
 * in-process Telegram Bot API server, which queues an Update. UpdateHandler handles that update,
 * and the test then reads back what the bot sent in the chat. Every test makes fresh random users
 * and chats, so the shared fixture and database need no cleanup between tests. The game tests
 * start from NewGameCardAsync, which leaves a group where the bot knows both players and a /new
 * card waits to be confirmed.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Telegram.Bot;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Translations;
using ALDENO.Types;
using Xunit;

namespace ALDENO.Tests.EndToEnd;

/// <summary>
/// Updates as a user sends them through the Telegram stand-in, handled by UpdateHandler with the
/// start's DI graph.
/// </summary>
public class UpdateHandlerTests(BotFixture bot) : IClassFixture<BotFixture>
{
    /// <summary>
    /// Expected texts are read from here rather than written as literals, so the assertions follow
    /// changes to the translations.
    /// </summary>
    private readonly TranslationBase _translation = new();

    [Fact]
    public async Task Start_in_private_greets_the_new_player()
    {
        var user = BotFixture.NewUser("Ann");

        await bot.SendAsync("/test/message", new { from = user, text = "/start" });

        // A private chat's id is the user's id, and the greeting is the first message in it.
        var greeting = (string?)(await bot.MessagesAsync(user.id))[0]!["text"];
        // Only the text before the {0} placeholder is compared, because the rest is filled in at
        // run time. For "Hi {0}!", only "Hi " would be checked.
        Assert.StartsWith(_translation.Help_start[.._translation.Help_start.IndexOf("{0}")], greeting);
    }

    [Fact]
    public async Task Help_in_a_group_answers_in_the_chat()
    {
        var chat = NewChat();

        await bot.SendAsync("/test/message", new { chat, from = BotFixture.NewUser("Ann"), text = "/help" });

        // Single also asserts that the bot sent exactly one message in the group.
        var usage = (string?)(await bot.MessagesAsync(chat.id)).Single()!["text"];
        Assert.Contains("/new @opponent 3:1", usage);
        Assert.EndsWith(_translation.Help_more_in_private, usage);
    }

    [Fact]
    public async Task New_game_is_confirmed_by_the_opponent_and_rated()
    {
        var (chat, author, opponent, card) = await NewGameCardAsync();

        // The opponent presses the confirm button on the card the author's /new produced.
        await bot.SendAsync("/test/press", new { chat_id = chat.id, message_id = (long)card["message_id"]!, from = opponent, data = "MatchConfirmed" });

        var database = bot.Services.CreateScope().ServiceProvider.GetRequiredService<IDbService>();
        // Both players already exist, so these calls read their main hands instead of creating new
        // ones.
        var winner = await database.GetOrCreatePlayerHandAsync(author.id, author.username, author.first_name, chat.id, "en", HandType.Main);
        var loser = await database.GetOrCreatePlayerHandAsync(opponent.id, opponent.username, opponent.first_name, chat.id, "en", HandType.Main);
        // The author recorded 3:1, so after confirmation both players have one game and the
        // winner's rating is higher.
        Assert.Equal((1, 1), (winner.Games, loser.Games));
        Assert.True(winner.Rating > loser.Rating);
    }

    [Fact]
    public async Task Unknown_button_is_ignored()
    {
        var (chat, _, opponent, card) = await NewGameCardAsync();
        // PostAsync queues the press without handling it, so the test can change its data first.
        var press = await bot.PostAsync("/test/press", new { chat_id = chat.id, message_id = (long)card["message_id"]!, from = opponent, data = "MatchConfirmed" });
        press.CallbackQuery!.Data = "Unknown_1";
        // A snapshot of the chat, compared after handling to show the press changed nothing.
        var before = (await bot.MessagesAsync(chat.id)).ToJsonString();

        await bot.HandleAsync(press);

        // The server records whether the callback query was answered; an unknown button must leave
        // it unanswered.
        Assert.False((bool)(await bot.Telegram.GetFromJsonAsync<JsonObject>($"/test/queries/{press.CallbackQuery.Id}"))!["answered"]!);
        Assert.Equal(before, (await bot.MessagesAsync(chat.id)).ToJsonString());
    }

    /// <summary>
    /// Group ids are negative, and the random range keeps chats of different tests and runs apart.
    /// </summary>
    private static TestChat NewChat() => new(-Random.Shared.NextInt64(1_000_000, 1_000_000_000), "supergroup", "Club");

    /// <summary>
    /// The author adds the bot to a group and the opponent writes there, so the bot knows both; then
    /// the author records 3:1 against the opponent with /new, and the bot answers with a card that
    /// has the confirm button ("MatchConfirmed").
    /// </summary>
    private async Task<(TestChat Chat, TestUser Author, TestUser Opponent, JsonNode Card)> NewGameCardAsync()
    {
        var chat = NewChat();
        var author = BotFixture.NewUser("Author");
        var opponent = BotFixture.NewUser("Opponent");
        // The joining member carries the bot's own id, so the join event is about the bot being
        // added.
        var botUser = new { id = bot.Services.GetRequiredService<ITelegramBotClient>().BotId, is_bot = true, first_name = "ALDENO", username = "tt_rating_dev_bot" };
        await bot.SendAsync("/test/join", new { chat, from = author, member = botUser });
        // The opponent writes in the group so the bot knows them and can resolve @username in the
        // /new below.
        await bot.SendAsync("/test/message", new { chat, from = opponent, text = "Hello" });

        await bot.SendAsync("/test/message", new { chat, from = author, text = $"/new @{opponent.username} 3:1" });

        // The card is the last message with a reply markup, which is the one holding the confirm
        // button.
        var card = (await bot.MessagesAsync(chat.id)).Last(m => m!["reply_markup"] != null)!;
        return (chat, author, opponent, card);
    }
}

#pragma warning disable IDE1006 // Named as the Bot API's JSON.
/// <summary>
/// Lower-case members so the record serialises to the field names the Bot API JSON uses.
/// </summary>
public record TestChat(long id, string type, string title);
#pragma warning restore IDE1006
