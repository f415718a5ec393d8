// Stand-in for the Google endpoints that FirebaseAdmin calls to send pushes: the OAuth2 token request
// (service-account JWT grant to the credentials' token_uri) and FCM's
// POST /v1/projects/{project}/messages:send. Keeps each message, listed at GET /test/messages, and
// answers 404 UNREGISTERED for tokens marked dead with POST /test/dead/{token}.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace FcmStandIn;

/// <summary>
/// A small HTTP server on 127.0.0.1 that issues access tokens and keeps the messages sent with them.
/// </summary>
public sealed class FcmServer
{
    private readonly ConcurrentQueue<JsonObject> _messages = new();
    private readonly ConcurrentDictionary<string, bool> _deadTokens = new();
    private readonly ConcurrentDictionary<string, bool> _accessTokens = new();
    private WebApplication? _app;

    /// <summary>
    /// The messages accepted so far, each as FCM's "message" object with the "name" it was given.
    /// </summary>
    public IReadOnlyCollection<JsonObject> Messages => _messages;

    /// <summary>
    /// Makes later sends to the device token fail as FCM does for an unregistered token.
    /// </summary>
    public void MarkDead(string token) => _deadTokens[token] = true;

    /// <summary>
    /// Starts serving on http://127.0.0.1 at the given port.
    /// </summary>
    public Task StartAsync(int port)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        _app = builder.Build();

        _app.MapPost("/token", (HttpRequest request) =>
        {
            IFormCollection form = request.Form;
            if (form["grant_type"] != "urn:ietf:params:oauth:grant-type:jwt-bearer" || string.IsNullOrEmpty(form["assertion"]))
            {
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            }

            string accessToken = Guid.NewGuid().ToString("N");
            _accessTokens[accessToken] = true;
            return Results.Json(new { access_token = accessToken, token_type = "Bearer", expires_in = 3600 });
        }).DisableAntiforgery();

        _app.MapPost("/v1/projects/{project}/messages:send", async (string project, HttpRequest request) =>
        {
            string authorization = request.Headers.Authorization.ToString();
            if (!authorization.StartsWith("Bearer ") || !_accessTokens.ContainsKey(authorization[7..]))
            {
                return Error(401, "UNAUTHENTICATED", "Request had invalid authentication credentials.");
            }

            JsonObject? message = (await JsonNode.ParseAsync(request.Body))?["message"]?.AsObject();
            if (message?["token"]?.GetValue<string>() is not { } token)
            {
                return Error(400, "INVALID_ARGUMENT", "Request contains an invalid argument.");
            }

            if (_deadTokens.ContainsKey(token))
            {
                return Error(404, "NOT_FOUND", "Requested entity was not found.", "UNREGISTERED");
            }

            string name = $"projects/{project}/messages/{Guid.NewGuid():N}";
            message["name"] = name;
            _messages.Enqueue(message.DeepClone().AsObject());
            return Results.Json(new { name });
        });

        _app.MapGet("/test/messages", () => Results.Json(_messages));
        _app.MapPost("/test/dead/{token}", (string token) => MarkDead(token));
        return _app.StartAsync();
    }

    /// <summary>
    /// Stops serving.
    /// </summary>
    public Task StopAsync() => _app?.StopAsync() ?? Task.CompletedTask;

    /// <summary>
    /// Completes when the server is stopped, by StopAsync or by Ctrl+C or SIGTERM.
    /// </summary>
    public Task WaitForShutdownAsync() => _app!.WaitForShutdownAsync();

    /// <summary>
    /// An error in the shape FCM answers with; the FcmError detail carries the messaging error code.
    /// </summary>
    private static IResult Error(int code, string status, string message, string? errorCode = null) =>
        Results.Json(new
        {
            error = new
            {
                code,
                message,
                status,
                details = errorCode is null ? new JsonArray()
                    : new JsonArray(new JsonObject { ["@type"] = "type.googleapis.com/google.firebase.fcm.v1.FcmError", ["errorCode"] = errorCode })
            }
        }, statusCode: code);
}
