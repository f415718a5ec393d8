// Stand-in for the RTTF federation website (a stub, not the real site): a small ASP.NET Core app that
// serves, from the data file rttf-data.json (embedded; another file can be given with --data), the
// pages the bot reads: the login form, player profiles, the bot account's messages list and
// conversations, and tournament pages, in the HTML shape the bot's parsers expect. It also takes, on
// its own path POST /stand-in/messages (form fields "from" and "text"), a private message from a
// player to the bot's account, which is how a player sends the confirmation code. State is in memory.
// Start: dotnet run --project stubs/Rttf [--urls http://localhost:8082] [--data path/to/data.json]
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Rttf;

/// <summary>
/// Builds and starts the RTTF website stand-in.
/// </summary>
public static class RttfSite
{
    private const string SessionCookie = "rttf_session";

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// Starts the stand-in on the given address and returns the running application.
    /// </summary>
    public static async Task<WebApplication> StartAsync(string url, string? dataPath = null)
    {
        var app = Build(dataPath is null ? ["--urls", url] : ["--urls", url, "--data", dataPath]);
        await app.StartAsync();
        return app;
    }

    /// <summary>
    /// Builds the stand-in; the address comes from "urls" (default http://localhost:8082), the data
    /// file from "data".
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://localhost:8082");
        var dataPath = builder.Configuration["data"];
        using var stream = dataPath is null
            ? typeof(RttfSite).Assembly.GetManifestResourceStream("rttf-data.json")!
            : File.OpenRead(dataPath);
        var data = JsonSerializer.Deserialize<SiteData>(stream, new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        var sessions = new ConcurrentDictionary<string, bool>();

        var app = builder.Build();

        app.MapGet("/login", () => Page("Вход",
            "<form id=\"login-form\" method=\"post\" action=\"login\"><input name=\"login\"><input name=\"password\" type=\"password\"><button>Войти</button></form>"));

        app.MapPost("/login", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            if (form["login"] != data.Account.Login || form["password"] != data.Account.Password)
            {
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }

            var session = Guid.NewGuid().ToString("N");
            sessions[session] = true;
            context.Response.Cookies.Append(SessionCookie, session);
            return Page("Вход", "<p>Вы вошли.</p>");
        });

        app.MapGet("/players/{id:int}", (int id) =>
        {
            var player = data.Players.FirstOrDefault(p => p.Id == id);
            return player is null ? Results.NotFound() : Page(player.Name, PlayerHtml(player));
        });

        app.MapGet("/tournaments/{id:int}", (int id) =>
        {
            var tournament = data.Tournaments.FirstOrDefault(t => t.Id == id);
            return tournament is null ? Results.NotFound() : Page(tournament.Name, TournamentHtml(tournament));
        });

        app.MapGet("/messages", (HttpContext context, int? userID) =>
        {
            if (!context.Request.Cookies.TryGetValue(SessionCookie, out var session) || !sessions.ContainsKey(session))
            {
                return Results.Redirect("login");
            }

            lock (data.Messages)
            {
                return Page("Сообщения", userID is null ? InboxHtml(data) : ConversationHtml(data, userID.Value));
            }
        });

        app.MapPost("/stand-in/messages", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            if (!int.TryParse(form["from"], out var from) || string.IsNullOrEmpty(form["text"]))
            {
                return Results.BadRequest();
            }

            lock (data.Messages)
            {
                data.Messages.Add(new MessageData { From = from, To = data.Account.Id, Text = form["text"]! });
            }

            return Results.Ok();
        });

        return app;
    }

    private static IResult Page(string title, string main) => Results.Content(
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Encode(title)}</title></head><body><div class=\"wrapper\"><main>{main}</main></div></body></html>",
        "text/html; charset=utf-8");

    private static string Encode(string text) => WebUtility.HtmlEncode(text);

    private static string PlayerHtml(PlayerData player)
    {
        var html = new StringBuilder($"<section class=\"player-info\"><h1>{Encode(player.Name)}</h1>");
        if (player.City is not null) html.Append($"<p>Город: <strong>{Encode(player.City)}</strong></p>");
        if (player.BirthDate is not null) html.Append($"<p>Дата рождения: <strong>{Encode(player.BirthDate)}</strong></p>");
        if (player.BornYear is not null) html.Append($"<p>Год рождения: <strong>{player.BornYear}</strong></p>");
        html.Append("</section><ul id=\"tabs\">");
        foreach (var (tab, rating) in Ratings(player))
        {
            html.Append($"<li data-tab=\"{tab}\">Рейтинг <dfn>{rating.Rating}</dfn></li>");
        }

        html.Append("</ul>");
        foreach (var (tab, rating) in Ratings(player))
        {
            html.Append($"<section class=\"{tab}\"><section class=\"player-stats\"><table><tbody>")
                .Append($"<tr><td>Рейтинг</td><td>{rating.Rating}</td></tr>")
                .Append($"<tr><td>Турниров</td><td>{rating.Tournaments}</td></tr>")
                .Append($"<tr><td>Игр</td><td>{Encode(rating.Games)}</td></tr>")
                .Append("</tbody></table></section><section class=\"player-results\">")
                .Append($"<a href=\"tournaments/\">{Encode(rating.Latest)}</a></section></section>");
        }

        return html.ToString();
    }

    private static IEnumerable<(string Tab, RatingData Rating)> Ratings(PlayerData player)
    {
        if (player.Main is not null) yield return ("rat_s", player.Main);
        if (player.Weak is not null) yield return ("rat_h", player.Weak);
    }

    private static string TournamentHtml(TournamentData tournament)
    {
        var html = new StringBuilder($"<section class=\"tournament-info\" data-status=\"{(tournament.Finished ? "finished" : "running")}\">")
            .Append($"<h1>{Encode(tournament.Name)}</h1><p>Дата: <strong>{Encode(tournament.Date)}</strong></p>")
            .Append($"<p>Статус: <strong>{(tournament.Finished ? "завершён" : "идёт")}</strong></p></section>")
            .Append("<section class=\"tournament-players\"><table><tbody>");
        foreach (var player in tournament.Players)
        {
            html.Append($"<tr data-player=\"{player.Id}\" data-tab=\"{(player.Hand == "weak" ? "rat_h" : "rat_s")}\">")
                .Append($"<td><a href=\"players/{player.Id}\">{Encode(player.Name)}</a></td><td class=\"rating\">{player.Rating}</td></tr>");
        }

        html.Append("</tbody></table></section><section class=\"tournament-games\"><table><tbody>");
        foreach (var game in tournament.Games)
        {
            html.Append($"<tr><td>{PlayerLink(tournament, game.Player1)}</td><td class=\"score\">{Encode(game.Score)}</td><td>{PlayerLink(tournament, game.Player2)}</td></tr>");
        }

        return html.Append("</tbody></table></section>").ToString();
    }

    private static string PlayerLink(TournamentData tournament, int id) =>
        $"<a href=\"players/{id}\">{Encode(tournament.Players.First(p => p.Id == id).Name)}</a>";

    private static string InboxHtml(SiteData data)
    {
        var html = new StringBuilder("<div id=\"messages\">");
        var partners = data.Messages.Select(m => m.From == data.Account.Id ? m.To : m.From).Distinct();
        foreach (var partner in partners)
        {
            var conversation = data.Messages.Where(m => m.From == partner || m.To == partner).ToList();
            var unread = conversation.Any(m => m.From == partner && !m.Read);
            html.Append($"<div class=\"last{(unread ? " new" : "")}\" onclick=\"location='messages?userID={partner}';\">")
                .Append($"<p>{Encode(conversation[^1].Text)}</p></div>");
        }

        return html.Append("</div>").ToString();
    }

    private static string ConversationHtml(SiteData data, int partner)
    {
        var html = new StringBuilder("<div id=\"messages\">");
        foreach (var message in data.Messages.Where(m => m.From == partner || m.To == partner))
        {
            html.Append($"<div class=\"{(message.From == partner ? "in" : "out")}\"><div class=\"avatar\"></div>")
                .Append($"<div class=\"body\"><div class=\"text\"><p>{Encode(message.Text)}</p></div></div></div>");
            // Opening a conversation marks its incoming messages as read.
            if (message.From == partner) message.Read = true;
        }

        return html.Append("</div>").ToString();
    }

    private sealed class SiteData
    {
        public AccountData Account { get; set; } = new();
        public List<PlayerData> Players { get; set; } = [];
        public List<TournamentData> Tournaments { get; set; } = [];
        public List<MessageData> Messages { get; set; } = [];
    }

    private sealed class AccountData
    {
        public int Id { get; set; }
        public string Login { get; set; } = "";
        public string Password { get; set; } = "";
    }

    private sealed class PlayerData
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string? City { get; set; }
        public string? BirthDate { get; set; }
        public int? BornYear { get; set; }
        public RatingData? Main { get; set; }
        public RatingData? Weak { get; set; }
    }

    private sealed class RatingData
    {
        public int Rating { get; set; }
        public int Tournaments { get; set; }
        public string Games { get; set; } = "";
        public string Latest { get; set; } = "";
    }

    private sealed class TournamentData
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string Date { get; set; } = "";
        public bool Finished { get; set; }
        public List<TournamentPlayerData> Players { get; set; } = [];
        public List<GameData> Games { get; set; } = [];
    }

    private sealed class TournamentPlayerData
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public int Rating { get; set; }
        public string? Hand { get; set; }
    }

    private sealed class GameData
    {
        public int Player1 { get; set; }
        public int Player2 { get; set; }
        public string Score { get; set; } = "";
    }

    private sealed class MessageData
    {
        public int From { get; set; }
        public int To { get; set; }
        public string Text { get; set; } = "";
        public bool Read { get; set; }
    }
}
