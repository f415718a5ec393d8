using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Telegram.Bot;
using Telegram.Bot.Types;
using ALDENO.Core;
using ALDENO.Tests.Services;
using Xunit;

namespace ALDENO.Tests.EndToEnd;

/// <summary>
/// The bot's services as Program.cs builds them, against an in-process Telegram Bot API stand-in and
/// the test database (ALDENO_TEST_DB, as the data tests). The hosted polling and timers are left
/// out: each test hands the update the stand-in queued to UpdateHandler itself.
/// </summary>
public sealed class BotFixture : IAsyncLifetime
{
    private WebApplication _telegram = null!;
    private WebApplicationFactory<UpdateHandler> _bot = null!;

    public HttpClient Telegram { get; } = new();

    public IServiceProvider Services => _bot.Services;

    public async Task InitializeAsync()
    {
        var url = $"http://127.0.0.1:{FreePort.Next()}";
        _telegram = TelegramBotApi.TelegramBotApiServer.Build(["--urls", url]);
        await _telegram.StartAsync();
        Telegram.BaseAddress = new Uri(url);

        // Environment variables reach the settings before Program reads them.
        Environment.SetEnvironmentVariable("TelegramBotApiUrl", url);
        Environment.SetEnvironmentVariable("ConnectionStrings__Default", Data.TestDatabase.ConnectionString);
        _bot = new WebApplicationFactory<UpdateHandler>()
            .WithWebHostBuilder(builder => builder.ConfigureTestServices(services => services.RemoveAll<IHostedService>()));
        // The stand-in learns the bot's id from its first request.
        await _bot.Services.GetRequiredService<ITelegramBotClient>().GetMe();
    }

    public async Task DisposeAsync()
    {
        await _bot.DisposeAsync();
        await _telegram.DisposeAsync();
    }

    /// <summary>
    /// A user unknown to the bot, in the stand-in's JSON shape.
    /// </summary>
    public static TestUser NewUser(string firstName)
    {
        var id = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
        return new TestUser(id, firstName, $"u{id}", "en");
    }

    /// <summary>
    /// Posts what a user does to a /test path of the stand-in and returns the update it queued.
    /// </summary>
    public async Task<Update> PostAsync(string path, object body)
    {
        var response = await Telegram.PostAsJsonAsync(path, body);
        response.EnsureSuccessStatusCode();
        return JsonSerializer.Deserialize<Update>(await response.Content.ReadAsStringAsync(), JsonBotAPI.Options)!;
    }

    /// <summary>
    /// Hands the update to UpdateHandler in a scope of its own, as the receiver does.
    /// </summary>
    public async Task HandleAsync(Update update)
    {
        await using var scope = _bot.Services.CreateAsyncScope();
        await scope.ServiceProvider.GetRequiredService<UpdateHandler>()
            .HandleUpdateAsync(scope.ServiceProvider.GetRequiredService<ITelegramBotClient>(), update, CancellationToken.None);
    }

    public async Task<Update> SendAsync(string path, object body)
    {
        var update = await PostAsync(path, body);
        await HandleAsync(update);
        return update;
    }

    /// <summary>
    /// What the bot sent in the chat, edits applied.
    /// </summary>
    public async Task<JsonArray> MessagesAsync(long chatId) =>
        (await Telegram.GetFromJsonAsync<JsonArray>($"/test/chats/{chatId}/messages"))!;
}

#pragma warning disable IDE1006 // Named as the Bot API's JSON.
public record TestUser(long id, string first_name, string username, string language_code);
#pragma warning restore IDE1006
