// Stand-in of the Telegram Bot API server for runs and tests. The bot reaches it through
// TelegramBotClientOptions(token, baseUrl): methods at {baseUrl}/bot{token}/{method} (JSON, form or
// multipart bodies, answered with {"ok":true,"result":...} or {"ok":false,"error_code":..,"description":..}),
// files at {baseUrl}/file/bot{token}/{path}. It keeps users, chats with their members and administrators,
// messages with ids, texts, entities and inline keyboards, edits and deletions, and queues updates for
// getUpdates. Only the methods the bot calls are answered. Under /test/ it takes what users do and lists
// what the bot sent:
//   POST /test/message  {"chat":{"id","type","title"}?, "from":{"id","first_name","username",...}, "text" |
//                        "location":{"latitude","longitude"}, "reply_to_message_id"?, "message_thread_id"?}
//                        (no chat: the user's private chat; a text gets bot_command, mention and url entities)
//   POST /test/service  {"chat", "from", one of "new_chat_title", "migrate_to_chat_id", "group_chat_created": true,
//                        "supergroup_chat_created": true}  chat service message; a new title renames the chat, and a
//                        group's migration moves it (members, messages) to the new supergroup id: migrate_to_chat_id
//                        is queued in the old chat, then migrate_from_chat_id in the new one (the one answered)
//   POST /test/join     {"chat", "from"?, "member"?}  new_chat_members service message (member: default from;
//                        the bot as member also queues my_chat_member);  POST /test/leave: left_chat_member
//   POST /test/press    {"chat_id", "message_id" | "ephemeral_message_id", "from", "data"}  callback_query
//   POST /test/inline   {"from", "query", "offset"?, "chat_type"?}  inline_query
//   POST /test/admin    {"chat_id", "user_id", "status"? ("administrator"|"creator"|"member"), "rights"?, "custom_title"?}
//   POST /test/users/{id}/photo  (body: image bytes) adds a profile photo
//   GET  /test/chats/{chatId}/messages[?all=true]  what the bot sent in the chat, in order ("deleted": true
//                        on deleted ones; all=true adds the users' messages)
//   GET  /test/queries/{id}  the answer to a callback or inline query
// Each POST answers with the update it queued (or {"ok":true} when it queued none). Users and chats come
// into being when first named; the bot is a member of every group unless it left or was made something
// else, and may write to a user only after the user wrote to it in private. The bot's id is taken from the
// token of its requests: before the bot's first request, paths that name the bot need one (e.g. getMe).
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TelegramBotApi;

/// <summary>
/// Builds the stand-in server; <c>--urls</c> sets where it listens (default http://127.0.0.1:8081) and
/// <c>--bot-username</c> the bot's username (default tt_rating_dev_bot).
/// </summary>
public static class TelegramBotApiServer
{
    private static readonly JsonSerializerOptions Output = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>
    /// Creates the server with empty state, ready to run or start.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:8081");
        }

        // The bot polls getUpdates in a loop; a line per request would drown the log.
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

        WebApplication app = builder.Build();
        BotApiState state = new(app.Configuration["bot-username"] ?? "tt_rating_dev_bot");

        app.Map("/bot{token}/{method}", async (string token, string method, HttpRequest request, CancellationToken ct) =>
        {
            // Any token of this shape is accepted, and its leading number becomes the bot's id.
            // The real Bot API server instead answers 401 Unauthorized for a token that belongs to
            // no bot.
            Match botId = Regex.Match(token, @"^(\d+):[\w-]+$");
            if (!botId.Success)
            {
                return Error(401, "Unauthorized");
            }

            try
            {
                Dictionary<string, byte[]> files = new();
                JsonObject parameters = await ReadParametersAsync(request, files);
                // Concurrent getUpdates calls are each answered here. The real server ends an
                // earlier long poll with 409 Conflict when another getUpdates request for the same
                // bot arrives.
                JsonNode? result = method.Equals("getUpdates", StringComparison.OrdinalIgnoreCase)
                    ? await state.GetUpdatesAsync(parameters, ct)
                    : state.Call(long.Parse(botId.Groups[1].Value), method.ToLowerInvariant(), parameters, files);
                return Json(new JsonObject { ["ok"] = true, ["result"] = result });
            }
            catch (ApiException e)
            {
                return Error(e.Code, e.Message);
            }
            catch (JsonException)
            {
                return Error(400, "Bad Request: can't parse JSON");
            }
        });

        app.MapGet("/file/bot{token}/{**path}", (string path) =>
            state.FileBytes(path) is { } bytes ? Results.Bytes(bytes, "application/octet-stream") : Results.NotFound());

        Test("/test/message", (state, body) => state.PostMessage(body));
        Test("/test/service", (state, body) => state.ServiceMessage(body));
        Test("/test/join", (state, body) => state.ChangeMembership(body, joined: true));
        Test("/test/leave", (state, body) => state.ChangeMembership(body, joined: false));
        Test("/test/press", (state, body) => state.Press(body));
        Test("/test/inline", (state, body) => state.InlineQuery(body));
        Test("/test/admin", (state, body) => state.SetAdmin(body));
        app.MapPost("/test/users/{id:long}/photo", async (long id, HttpRequest request) =>
        {
            using MemoryStream bytes = new();
            await request.Body.CopyToAsync(bytes);
            return Answer(() => state.AddProfilePhoto(id, bytes.ToArray()));
        });
        app.MapGet("/test/chats/{chatId:long}/messages", (long chatId, bool? all) => Answer(() => state.ListMessages(chatId, all == true)));
        app.MapGet("/test/queries/{id}", (string id) => Answer(() => state.QueryAnswer(id)));
        return app;

        void Test(string path, Func<BotApiState, JsonObject, JsonNode?> handler) =>
            app.MapPost(path, async (HttpRequest request) =>
            {
                try
                {
                    JsonObject body = await JsonNode.ParseAsync(request.Body) as JsonObject ?? new JsonObject();
                    return Answer(() => handler(state, body));
                }
                catch (JsonException)
                {
                    return Error(400, "Bad Request: can't parse JSON");
                }
            });
    }

    private static IResult Answer(Func<JsonNode?> action)
    {
        try
        {
            return Json(action() ?? new JsonObject());
        }
        catch (ApiException e)
        {
            return Error(e.Code, e.Message);
        }
    }

    private static IResult Json(JsonNode node, int status = 200) =>
        Results.Content(node.ToJsonString(Output), "application/json", Encoding.UTF8, status);

    private static IResult Error(int code, string description) =>
        Json(new JsonObject { ["ok"] = false, ["error_code"] = code, ["description"] = description }, code);

    /// <summary>
    /// Gathers the method's parameters from the query string and the JSON, form or multipart body;
    /// uploaded files go to <paramref name="files"/> by part name.
    /// </summary>
    private static async Task<JsonObject> ReadParametersAsync(HttpRequest request, Dictionary<string, byte[]> files)
    {
        JsonObject parameters = new();
        if (request.HasFormContentType)
        {
            IFormCollection form = await request.ReadFormAsync();
            foreach ((string key, Microsoft.Extensions.Primitives.StringValues value) in form)
            {
                string text = value.ToString();
                parameters[key] = text.StartsWith('{') || text.StartsWith('[') ? JsonNode.Parse(text) : JsonValue.Create(text);
            }

            foreach (IFormFile file in form.Files)
            {
                using MemoryStream bytes = new();
                await file.CopyToAsync(bytes);
                files[file.Name] = bytes.ToArray();
            }
        }
        else
        {
            string body = await new StreamReader(request.Body).ReadToEndAsync();
            if (!string.IsNullOrWhiteSpace(body))
            {
                parameters = JsonNode.Parse(body) as JsonObject ?? throw new ApiException(400, "Bad Request: parameters must be an object");
            }
        }

        foreach ((string key, Microsoft.Extensions.Primitives.StringValues value) in request.Query)
        {
            parameters[key] ??= JsonValue.Create(value.ToString());
        }

        return parameters;
    }
}

/// <summary>
/// An error answered in the Bot API envelope with this code and description.
/// </summary>
public sealed class ApiException(int code, string description) : Exception(description)
{
    public int Code { get; } = code;
}

/// <summary>
/// Everything the server keeps: users, chats with members and messages, files, queries and the update
/// queue. All access is under a lock on the instance.
/// </summary>
public sealed class BotApiState(string botUsername)
{
    private static readonly string[] Rights =
    [
        "can_manage_chat", "can_delete_messages", "can_manage_video_chats", "can_restrict_members", "can_promote_members",
        "can_change_info", "can_invite_users", "can_post_stories", "can_edit_stories", "can_delete_stories",
        "can_pin_messages", "can_manage_topics", "can_manage_tags",
    ];

    private readonly Dictionary<long, JsonObject> _users = new();
    private readonly Dictionary<long, List<string>> _profilePhotos = new();
    private readonly Dictionary<long, Chat> _chats = new();
    private readonly Dictionary<string, (byte[] Bytes, string Path, string UniqueId)> _files = new();
    private readonly Dictionary<string, JsonObject?> _queries = new();
    private readonly Dictionary<string, JsonNode?> _botSettings = new();
    private readonly List<JsonObject> _updates = new();
    private TaskCompletionSource _updateAdded = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private int _nextUpdateId = 1;
    private int _nextObjectId = 1;

    /// <summary>
    /// The id of the bot, from the token of its latest request.
    /// </summary>
    public long BotId { get; private set; }

    private sealed class Chat(JsonObject json)
    {
        public JsonObject Json { get; } = json;
        public Dictionary<long, JsonObject> Members { get; } = new();
        public List<StoredMessage> Messages { get; } = new();
        public int NextMessageId { get; set; } = 1;
        public int NextEphemeralId { get; set; } = 1;
        public long Id => Long(Json["id"])!.Value;
        public bool IsGroup => (string?)Json["type"] != "private";
    }

    private sealed class StoredMessage(JsonObject json, bool fromBot)
    {
        public JsonObject Json { get; } = json;
        public bool FromBot { get; } = fromBot;
        public bool Deleted { get; set; }
    }

    /// <summary>
    /// Answers one Bot API method (lower-case name) other than getUpdates.
    /// </summary>
    public JsonNode? Call(long botId, string method, JsonObject p, Dictionary<string, byte[]> files)
    {
        lock (this)
        {
            BotId = botId;
            // No rate limits apply here, so the 429 Too Many Requests answers with retry_after
            // that the real server gives never occur. sendChatAction only checks that the chat is
            // reachable and shows nothing.
            return method switch
            {
                "getme" => BotUser(getMe: true),
                "sendmessage" => SendMessage(p),
                "sendphoto" => SendPhoto(p, files),
                "sendlocation" => SendBotMessage(TargetChat(p), p, new JsonObject
                {
                    ["location"] = new JsonObject { ["latitude"] = Double(p["latitude"]), ["longitude"] = Double(p["longitude"]) },
                }),
                "copymessage" => CopyMessage(p),
                "editmessagetext" => EditText(FindMessage(TargetChat(p), p, "edit"), p),
                "editephemeralmessagetext" => EditText(FindMessage(TargetChat(p), p, "edit"), p) is not null,
                "deletemessage" => DeleteMessage(TargetChat(p), p),
                "deleteephemeralmessage" => DeleteMessage(TargetChat(p), p),
                "answercallbackquery" => AnswerQuery(Str(p["callback_query_id"]), p),
                "answerinlinequery" => AnswerQuery(Str(p["inline_query_id"]), p),
                "sendchataction" => TargetChat(p) is not null,
                "getchat" => GetChat(TargetChat(p)),
                "getchatmember" => GetChatMember(TargetChat(p), Long(p["user_id"])),
                "getchatadministrators" => GetChatAdministrators(TargetChat(p), Bool(p["return_bots"])),
                "promotechatmember" => PromoteChatMember(TargetChat(p), p),
                "setchatmembertag" => SetChatMemberTag(TargetChat(p), p),
                "getfile" => GetFile(Str(p["file_id"])),
                "getuserprofilephotos" => GetUserProfilePhotos(p),
                "setmycommands" => SetMyCommands(p),
                "setmydefaultadministratorrights" => StoreSetting($"rights:{Bool(p["for_channels"])}", p["rights"]?.DeepClone()),
                "setmyname" => StoreSetting($"name:{Str(p["language_code"])}", Str(p["name"])),
                "setmydescription" => StoreSetting($"description:{Str(p["language_code"])}", Str(p["description"])),
                "setmyshortdescription" => StoreSetting($"short_description:{Str(p["language_code"])}", Str(p["short_description"])),
                "getmyname" => new JsonObject { ["name"] = Setting("name", p) ?? botUsername },
                "getmydescription" => new JsonObject { ["description"] = Setting("description", p) ?? "" },
                "getmyshortdescription" => new JsonObject { ["short_description"] = Setting("short_description", p) ?? "" },
                _ => throw new ApiException(404, "Not Found: method not found"),
            };
        }
    }

    /// <summary>
    /// getUpdates: forgets updates below a positive offset (or all but the last -offset ones for a
    /// negative offset), then answers up to limit updates, waiting up to timeout seconds for one.
    /// </summary>
    public async Task<JsonNode?> GetUpdatesAsync(JsonObject p, CancellationToken ct)
    {
        long offset = Long(p["offset"]) ?? 0;
        int limit = (int)Math.Clamp(Long(p["limit"]) ?? 100, 1, 100);
        long timeout = Math.Max(0, Long(p["timeout"]) ?? 0);
        // A short poll (timeout 0) with nothing queued is answered after about a network round trip,
        // as a remote server would, so a client polling in a loop does not spin.
        DateTime deadline = DateTime.UtcNow + (timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromMilliseconds(100));
        bool forgotten = false;
        while (true)
        {
            Task added;
            lock (this)
            {
                if (!forgotten)
                {
                    _updates.RemoveRange(0, offset < 0
                        ? Math.Max(0, _updates.Count + (int)Math.Max(offset, int.MinValue + 1))
                        : _updates.Count(u => Long(u["update_id"]) < offset));
                    forgotten = true;
                }

                TimeSpan left = deadline - DateTime.UtcNow;
                if (_updates.Count > 0 || left <= TimeSpan.Zero)
                {
                    return new JsonArray(_updates.Take(limit).Select(u => u.DeepClone()).ToArray());
                }

                added = Task.WhenAny(_updateAdded.Task, Task.Delay(left, ct));
            }

            await added;
            ct.ThrowIfCancellationRequested();
        }
    }

    /// <summary>
    /// The contents of a file the server holds, by its file_path.
    /// </summary>
    public byte[]? FileBytes(string path)
    {
        lock (this)
        {
            return _files.Values.FirstOrDefault(f => f.Path == path).Bytes;
        }
    }

    // ---- What users do (the /test/ paths) ----

    /// <summary>
    /// A user's message in a private or group chat: a text, with bot_command, mention and url
    /// entities, or a location.
    /// </summary>
    public JsonNode PostMessage(JsonObject body)
    {
        lock (this)
        {
            JsonObject from = RememberUser(body["from"]);
            Chat chat = EnsureChat(body["chat"], from);
            JsonNode? location = body["location"];
            string? text = Str(body["text"]);
            if (text is null && location is null)
            {
                throw new ApiException(400, "Bad Request: text or location is required");
            }

            JsonObject message = NewMessage(chat, from, Long(body["message_thread_id"]), Long(body["reply_to_message_id"]), false);
            if (text is null)
            {
                message["location"] = new JsonObject { ["latitude"] = Double(location!["latitude"]), ["longitude"] = Double(location["longitude"]) };
                return Enqueue("message", Store(chat, message, false));
            }

            message["text"] = text;
            // Only commands, mentions and http(s) links become entities here. Telegram's own
            // parsing of a user's text also marks hashtags, cashtags, e-mail addresses, phone
            // numbers and bare domain names.
            JsonArray entities = new(Regex.Matches(text, @"(?<=^|\s)(/[A-Za-z0-9_]{1,32}(?:@[A-Za-z0-9_]{3,32})?|@[A-Za-z0-9_]{4,32}|https?://\S+)")
                .Select(m => (JsonNode)new JsonObject
                {
                    ["type"] = m.Value.StartsWith('/') ? "bot_command" : m.Value.StartsWith('@') ? "mention" : "url",
                    ["offset"] = m.Index,
                    ["length"] = m.Length,
                }).ToArray());
            if (entities.Count > 0)
            {
                message["entities"] = entities;
            }

            return Enqueue("message", Store(chat, message, false));
        }
    }

    /// <summary>
    /// A service message in a group: a new title, a group or supergroup just created, or a group's
    /// migration to a supergroup (see the list at the top).
    /// </summary>
    public JsonNode ServiceMessage(JsonObject body)
    {
        lock (this)
        {
            JsonObject from = RememberUser(body["from"]);
            Chat chat = EnsureChat(body["chat"], from);
            string kind = new[] { "new_chat_title", "migrate_to_chat_id", "group_chat_created", "supergroup_chat_created" }
                .FirstOrDefault(key => body[key] is not null) ?? throw new ApiException(400, "Bad Request: no service message given");
            long? newId = kind == "migrate_to_chat_id" ? Long(body[kind]) : null;
            if (!chat.IsGroup || (newId is not null && ((string?)chat.Json["type"] != "group" || _chats.ContainsKey(newId.Value))))
            {
                throw new ApiException(400, $"Bad Request: {kind} can't be sent in this chat");
            }

            JsonObject message = NewMessage(chat, from, null, null, false);
            message[kind] = body[kind]!.DeepClone();
            if (kind == "new_chat_title")
            {
                chat.Json["title"] = body[kind]!.DeepClone();
                message["chat"] = chat.Json.DeepClone();
            }

            if (newId is null)
            {
                return Enqueue("message", Store(chat, message, false));
            }

            // The group becomes the supergroup: the same members and messages under the new id.
            Enqueue("message", Store(chat, message, false));
            long oldId = chat.Id;
            _chats.Remove(oldId);
            chat.Json["id"] = newId;
            chat.Json["type"] = "supergroup";
            chat.Messages.ForEach(m => m.Json["chat"] = chat.Json.DeepClone());
            _chats[newId.Value] = chat;
            JsonObject migrated = NewMessage(chat, (JsonObject)from.DeepClone(), null, null, false);
            migrated["migrate_from_chat_id"] = oldId;
            return Enqueue("message", Store(chat, migrated, false));
        }
    }

    /// <summary>
    /// A member joins (new_chat_members) or leaves (left_chat_member) a group; for the bot itself a
    /// my_chat_member update comes before the service message.
    /// </summary>
    public JsonNode ChangeMembership(JsonObject body, bool joined)
    {
        lock (this)
        {
            JsonObject from = RememberUser(body["from"] ?? body["member"]);
            JsonObject member = RememberUser(body["member"] ?? body["from"]);
            Chat chat = EnsureChat(body["chat"], from);
            if (!chat.IsGroup)
            {
                throw new ApiException(400, "Bad Request: a private chat has no members to change");
            }

            long memberId = Long(member["id"])!.Value;
            string newStatus = joined ? "member" : "left";
            if (memberId == BotId)
            {
                // A bot that joins was not in the group before.
                if (joined)
                {
                    chat.Members.TryAdd(BotId, new JsonObject { ["status"] = "left" });
                }
                ChangeBotStatus(chat, from, new JsonObject { ["status"] = newStatus });
            }
            else
            {
                chat.Members[memberId] = new JsonObject { ["status"] = newStatus };
            }

            JsonObject message = NewMessage(chat, from, null, null, false);
            message[joined ? "new_chat_members" : "left_chat_member"] = joined ? new JsonArray(member) : member;
            return Enqueue("message", Store(chat, message, false));
        }
    }

    /// <summary>
    /// A user presses the inline button with the given callback_data on a message the bot sent.
    /// </summary>
    public JsonNode Press(JsonObject body)
    {
        lock (this)
        {
            JsonObject from = RememberUser(body["from"]);
            Chat chat = FindChat(Long(body["chat_id"])) ?? throw new ApiException(400, "Bad Request: chat not found");
            string data = Str(body["data"]) ?? "";
            StoredMessage message = FindMessage(chat, body, "press");
            bool hasButton = message.Json["reply_markup"]?["inline_keyboard"]?.AsArray()
                .SelectMany(row => row!.AsArray()).Any(button => Str(button?["callback_data"]) == data) == true;
            if (!message.FromBot || !hasButton)
            {
                throw new ApiException(400, $"Bad Request: the message has no button with callback_data \"{data}\"");
            }

            string id = NewQueryId();
            // chat_instance is the chat id as text here. The real value is an opaque identifier
            // that is not the chat's id.
            return Enqueue("callback_query", new JsonObject
            {
                ["id"] = id,
                ["from"] = from,
                ["message"] = message.Json.DeepClone(),
                ["chat_instance"] = chat.Id.ToString(),
                ["data"] = data,
            });
        }
    }

    /// <summary>
    /// A user types an inline query to the bot.
    /// </summary>
    public JsonNode InlineQuery(JsonObject body)
    {
        lock (this)
        {
            JsonObject query = new()
            {
                ["id"] = NewQueryId(),
                ["from"] = RememberUser(body["from"]),
                ["query"] = Str(body["query"]) ?? "",
                ["offset"] = Str(body["offset"]) ?? "",
            };
            if (Str(body["chat_type"]) is { } chatType)
            {
                query["chat_type"] = chatType;
            }

            return Enqueue("inline_query", query);
        }
    }

    /// <summary>
    /// Makes a user (or the bot) a group's administrator or creator with the given rights (all by
    /// default), or a plain member again. A change of the bot's status queues my_chat_member.
    /// </summary>
    public JsonNode SetAdmin(JsonObject body)
    {
        lock (this)
        {
            Chat chat = FindChat(Long(body["chat_id"])) ?? throw new ApiException(400, "Bad Request: chat not found");
            long userId = Long(body["user_id"]) ?? throw new ApiException(400, "Bad Request: user_id is required");
            JsonObject member = new() { ["status"] = Str(body["status"]) ?? "administrator" };
            if ((string?)member["status"] == "creator")
            {
                member["is_anonymous"] = false;
            }

            if ((string?)member["status"] == "administrator")
            {
                member["can_be_edited"] = false;
                member["is_anonymous"] = false;
                foreach (string right in Rights)
                {
                    member[right] = body["rights"]?[right] is { } given ? Bool(given) : true;
                }
            }

            if (Str(body["custom_title"]) is { } title)
            {
                member["custom_title"] = title;
            }

            if (userId != BotId)
            {
                RememberUser(new JsonObject { ["id"] = userId });
                chat.Members[userId] = member;
                return new JsonObject { ["ok"] = true };
            }

            JsonObject creator = chat.Members.Where(m => (string?)m.Value["status"] == "creator").Select(m => UserJson(m.Key)).FirstOrDefault()
                ?? RememberUser(new JsonObject { ["id"] = userId });
            return ChangeBotStatus(chat, creator, member);
        }
    }

    /// <summary>
    /// Adds a profile photo to a known user, for getUserProfilePhotos and getFile.
    /// </summary>
    public JsonNode AddProfilePhoto(long userId, byte[] bytes)
    {
        lock (this)
        {
            if (!_users.ContainsKey(userId))
            {
                throw new ApiException(400, "Bad Request: user not found");
            }

            string fileId = AddFile(bytes, "profile_photos");
            _profilePhotos.TryAdd(userId, new List<string>());
            _profilePhotos[userId].Insert(0, fileId);
            return PhotoSizes(fileId);
        }
    }

    /// <summary>
    /// What the bot sent in a chat, in order, as it stands now; with all, the users' messages too.
    /// </summary>
    public JsonNode ListMessages(long chatId, bool all)
    {
        lock (this)
        {
            Chat chat = FindChat(chatId) ?? throw new ApiException(404, "Not Found: chat not found");
            return new JsonArray(chat.Messages.Where(m => all || m.FromBot).Select(m =>
            {
                JsonObject json = (JsonObject)m.Json.DeepClone();
                if (m.Deleted)
                {
                    json["deleted"] = true;
                }

                return (JsonNode)json;
            }).ToArray());
        }
    }

    /// <summary>
    /// The bot's answer to a callback or inline query: {"answered": false} until it answers.
    /// </summary>
    public JsonNode QueryAnswer(string id)
    {
        lock (this)
        {
            if (!_queries.TryGetValue(id, out JsonObject? answer))
            {
                throw new ApiException(404, "Not Found: query not found");
            }

            JsonObject result = (JsonObject?)answer?.DeepClone() ?? new JsonObject();
            result["answered"] = answer is not null;
            return result;
        }
    }

    // ---- Bot API methods ----

    private JsonNode SendMessage(JsonObject p)
    {
        Chat chat = TargetChat(p);
        (string text, JsonArray entities) = Format(p, "text", "entities");
        CheckLength(text, 4096, "message is too long");
        JsonObject content = new() { ["text"] = text };
        if (entities.Count > 0)
        {
            content["entities"] = entities;
        }

        return SendBotMessage(chat, p, content);
    }

    private JsonNode SendPhoto(JsonObject p, Dictionary<string, byte[]> files)
    {
        Chat chat = TargetChat(p);
        string? photo = Str(p["photo"]);
        string? part = photo is null ? "photo" : photo.StartsWith("attach://") ? photo[9..] : null;
        // A file_id the server doesn't hold, or a URL, becomes a new empty file here. The real
        // server downloads a URL and rejects an unknown file_id.
        string fileId = part is not null
            ? AddFile(files.GetValueOrDefault(part) ?? throw new ApiException(400, "Bad Request: there is no photo in the request"), "photos")
            : _files.ContainsKey(photo!) ? photo! : AddFile([], "photos");
        JsonObject content = new() { ["photo"] = PhotoSizes(fileId) };
        AddCaption(content, p);
        return SendBotMessage(chat, p, content);
    }

    private JsonNode CopyMessage(JsonObject p)
    {
        Chat source = FindChat(Long(p["from_chat_id"])) ?? throw new ApiException(400, "Bad Request: chat not found");
        StoredMessage original = source.Messages.FirstOrDefault(m => !m.Deleted && Long(m.Json["message_id"]) == Long(p["message_id"]) && Long(m.Json["message_id"]) != 0)
            ?? throw new ApiException(400, "Bad Request: message to copy not found");
        JsonObject content = new();
        foreach (string key in new[] { "text", "entities", "photo", "caption", "caption_entities", "location" })
        {
            if (original.Json[key] is { } value)
            {
                content[key] = value.DeepClone();
            }
        }

        if (content.Count == 0)
        {
            throw new ApiException(400, "Bad Request: message can't be copied");
        }

        if (p["caption"] is not null && content["photo"] is not null)
        {
            content.Remove("caption");
            content.Remove("caption_entities");
            AddCaption(content, p);
        }

        JsonObject sent = (JsonObject)SendBotMessage(TargetChat(p), p, content);
        return new JsonObject { ["message_id"] = sent["message_id"]!.DeepClone() };
    }

    private JsonNode EditText(StoredMessage message, JsonObject p)
    {
        if (!message.FromBot)
        {
            throw new ApiException(400, "Bad Request: message can't be edited");
        }

        if (message.Json["text"] is null)
        {
            throw new ApiException(400, "Bad Request: there is no text in the message to edit");
        }

        (string text, JsonArray entities) = Format(p, "text", "entities");
        CheckLength(text, 4096, "MESSAGE_TOO_LONG");
        JsonObject? markup = InlineKeyboard(p);
        if (text == (string?)message.Json["text"]
            && JsonNode.DeepEquals(entities.Count > 0 ? entities : null, message.Json["entities"])
            && JsonNode.DeepEquals(markup, message.Json["reply_markup"]))
        {
            throw new ApiException(400, "Bad Request: message is not modified: specified new message content and reply markup are exactly the same as a current content and reply markup of the message");
        }

        message.Json["text"] = text;
        message.Json.Remove("entities");
        if (entities.Count > 0)
        {
            message.Json["entities"] = entities;
        }

        message.Json.Remove("reply_markup");
        if (markup is not null)
        {
            message.Json["reply_markup"] = markup;
        }

        message.Json["edit_date"] = Now();
        return message.Json.DeepClone();
    }

    private JsonNode DeleteMessage(Chat chat, JsonObject p)
    {
        StoredMessage message = FindMessage(chat, p, "delete");
        // There is no age limit on deletion here, and a deleted message stays stored with its
        // flag. The real server refuses to delete messages sent more than 48 hours ago.
        if (!message.FromBot && chat.IsGroup && !BotHas(chat, "can_delete_messages"))
        {
            throw new ApiException(400, "Bad Request: message can't be deleted");
        }

        message.Deleted = true;
        return true;
    }

    private JsonNode AnswerQuery(string? id, JsonObject p)
    {
        // Queries never expire here, so a late answer still succeeds. The real server gives this
        // same error once its response timeout has passed.
        if (id is null || !_queries.TryGetValue(id, out JsonObject? answer) || answer is not null)
        {
            throw new ApiException(400, "Bad Request: query is too old and response timeout expired or query ID is invalid");
        }

        p.Remove("callback_query_id");
        p.Remove("inline_query_id");
        _queries[id] = p;
        return true;
    }

    private JsonNode GetChat(Chat chat)
    {
        JsonObject info = (JsonObject)chat.Json.DeepClone();
        // These are fixed values. Most fields of the real ChatFullInfo, such as photo, description
        // and permissions, are absent.
        info["accent_color_id"] = 0;
        info["max_reaction_count"] = 11;
        info["accepted_gift_types"] = new JsonObject
        {
            ["unlimited_gifts"] = false, ["limited_gifts"] = false, ["unique_gifts"] = false, ["premium_subscription"] = false,
        };
        return info;
    }

    private JsonNode GetChatMember(Chat chat, long? userId)
    {
        if (userId is not { } id || (!_users.ContainsKey(id) && id != BotId))
        {
            throw new ApiException(400, "Bad Request: user not found");
        }

        if (!chat.IsGroup)
        {
            return MemberJson(id, new JsonObject { ["status"] = id == chat.Id || id == BotId ? "member" : "left" });
        }

        return MemberJson(id, chat.Members.GetValueOrDefault(id) ?? new JsonObject { ["status"] = id == BotId ? "member" : "left" });
    }

    private JsonNode GetChatAdministrators(Chat chat, bool returnBots)
    {
        if (!chat.IsGroup)
        {
            throw new ApiException(400, "Bad Request: there are no administrators in the private chat");
        }

        return new JsonArray(chat.Members
            .Where(m => (string?)m.Value["status"] is "creator" or "administrator")
            .Where(m => returnBots || m.Key == BotId || !Bool(_users.GetValueOrDefault(m.Key)?["is_bot"]))
            .Select(m => MemberJson(m.Key, m.Value)).ToArray());
    }

    private JsonNode PromoteChatMember(Chat chat, JsonObject p)
    {
        long userId = Long(p["user_id"]) ?? 0;
        // Only can_promote_members is checked. The real server also requires the bot to hold every
        // right it grants.
        if (!chat.IsGroup || !BotHas(chat, "can_promote_members"))
        {
            throw new ApiException(400, "Bad Request: not enough rights");
        }

        if (chat.Members.GetValueOrDefault(userId) is not { } current || (string?)current["status"] is "left" or "kicked")
        {
            throw new ApiException(400, "Bad Request: user not found");
        }

        if ((string?)current["status"] == "creator")
        {
            throw new ApiException(400, "Bad Request: can't change the chat owner's rights");
        }

        JsonObject member = new() { ["status"] = "member" };
        if (Rights.Any(right => Bool(p[right])))
        {
            member = new JsonObject { ["status"] = "administrator", ["can_be_edited"] = true, ["is_anonymous"] = Bool(p["is_anonymous"]) };
            foreach (string right in Rights)
            {
                member[right] = Bool(p[right]);
            }
        }

        chat.Members[userId] = member;
        return true;
    }

    private JsonNode SetChatMemberTag(Chat chat, JsonObject p)
    {
        long userId = Long(p["user_id"]) ?? 0;
        if (!chat.IsGroup || !BotHas(chat, "can_manage_tags"))
        {
            throw new ApiException(400, "Bad Request: not enough rights");
        }

        if (chat.Members.GetValueOrDefault(userId) is not { } member || (string?)member["status"] is "left" or "kicked")
        {
            throw new ApiException(400, "Bad Request: user not found");
        }

        member.Remove("tag");
        if (!string.IsNullOrEmpty(Str(p["tag"])))
        {
            member["tag"] = Str(p["tag"]);
        }

        return true;
    }

    private JsonNode GetFile(string? fileId)
    {
        if (fileId is null || !_files.TryGetValue(fileId, out var file))
        {
            throw new ApiException(400, "Bad Request: invalid file_id");
        }

        return new JsonObject { ["file_id"] = fileId, ["file_unique_id"] = file.UniqueId, ["file_size"] = file.Bytes.Length, ["file_path"] = file.Path };
    }

    private JsonNode GetUserProfilePhotos(JsonObject p)
    {
        long userId = Long(p["user_id"]) ?? 0;
        if (!_users.ContainsKey(userId))
        {
            throw new ApiException(400, "Bad Request: user not found");
        }

        List<string> photos = _profilePhotos.GetValueOrDefault(userId) ?? new List<string>();
        // limit is used as given with no clamping, while the real server accepts only 1 to 100.
        return new JsonObject
        {
            ["total_count"] = photos.Count,
            ["photos"] = new JsonArray(photos.Skip((int)(Long(p["offset"]) ?? 0)).Take((int)(Long(p["limit"]) ?? 100)).Select(f => (JsonNode)PhotoSizes(f)).ToArray()),
        };
    }

    private JsonNode SetMyCommands(JsonObject p)
    {
        JsonArray commands = p["commands"] as JsonArray ?? throw new ApiException(400, "Bad Request: commands are required");
        if (commands.Count > 100 || commands.Any(c => !Regex.IsMatch(Str(c?["command"]) ?? "", "^[a-z0-9_]{1,32}$")
                                                       || Str(c?["description"]) is not { Length: >= 1 and <= 256 }))
        {
            throw new ApiException(400, "Bad Request: BOT_COMMAND_INVALID");
        }

        return StoreSetting($"commands:{p["scope"]?.ToJsonString()}:{Str(p["language_code"])}", commands.DeepClone());
    }

    // ---- Helpers ----

    private JsonNode SendBotMessage(Chat chat, JsonObject p, JsonObject content)
    {
        long? receiver = Long(p["ephemeral_message_parameters"]?["receiver_user_id"]);
        if (receiver is not null && chat.IsGroup && !BotHas(chat, null))
        {
            throw new ApiException(400, "Bad Request: BOT_NOT_ADMIN");
        }

        JsonNode? replyTo = p["reply_parameters"];
        JsonObject message = NewMessage(chat, BotUser(), Long(p["message_thread_id"]), Long(replyTo?["message_id"]), Bool(replyTo?["allow_sending_without_reply"]), receiver is not null);
        foreach ((string key, JsonNode? value) in content.ToList())
        {
            content.Remove(key);
            message[key] = value;
        }

        if (InlineKeyboard(p) is { } markup)
        {
            message["reply_markup"] = markup;
        }

        if (receiver is not null)
        {
            message["receiver_user"] = UserJson(receiver.Value);
            message["ephemeral_message_id"] = chat.NextEphemeralId++;
        }

        return Store(chat, message, true);
    }

    private JsonObject NewMessage(Chat chat, JsonObject from, long? threadId, long? replyToId, bool allowWithoutReply, bool ephemeral = false)
    {
        JsonObject message = new()
        {
            ["message_id"] = 0,
            ["from"] = from,
            ["chat"] = chat.Json.DeepClone(),
            ["date"] = Now(),
        };
        if (threadId is not null)
        {
            message["message_thread_id"] = threadId;
        }

        if (replyToId is not null)
        {
            StoredMessage? replied = chat.Messages.FirstOrDefault(m => !m.Deleted && Long(m.Json["message_id"]) == replyToId && replyToId != 0);
            if (replied is null && !allowWithoutReply)
            {
                throw new ApiException(400, "Bad Request: message to be replied not found");
            }

            if (replied is not null)
            {
                JsonObject copy = (JsonObject)replied.Json.DeepClone();
                copy.Remove("reply_to_message");
                message["reply_to_message"] = copy;
            }
        }

        // The id is taken last, so a request that fails above uses none.
        message["message_id"] = ephemeral ? 0 : chat.NextMessageId++;
        return message;
    }

    private JsonNode Store(Chat chat, JsonObject message, bool fromBot)
    {
        chat.Messages.Add(new StoredMessage(message, fromBot));
        return message.DeepClone();
    }

    private JsonNode Enqueue(string kind, JsonNode payload)
    {
        JsonObject update = new() { ["update_id"] = _nextUpdateId++, [kind] = payload };
        // Updates stay queued until an offset confirms them, with no age limit. The real server
        // drops unconfirmed updates after 24 hours.
        _updates.Add(update);
        _updateAdded.TrySetResult();
        _updateAdded = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        return update.DeepClone();
    }

    private JsonNode ChangeBotStatus(Chat chat, JsonObject by, JsonObject member)
    {
        JsonObject old = chat.Members.GetValueOrDefault(BotId) ?? new JsonObject { ["status"] = "member" };
        chat.Members[BotId] = member;
        return Enqueue("my_chat_member", new JsonObject
        {
            ["chat"] = chat.Json.DeepClone(),
            ["from"] = by.DeepClone(),
            ["date"] = Now(),
            ["old_chat_member"] = MemberJson(BotId, old),
            ["new_chat_member"] = MemberJson(BotId, member),
        });
    }

    private StoredMessage FindMessage(Chat chat, JsonNode p, string action)
    {
        long? ephemeralId = Long(p["ephemeral_message_id"]);
        long? receiver = Long(p["receiver_user_id"]) ?? Long(p["from"]?["id"]);
        return chat.Messages.FirstOrDefault(m => !m.Deleted && (ephemeralId is null
                   ? Long(m.Json["message_id"]) == Long(p["message_id"]) && m.Json["ephemeral_message_id"] is null
                   : Long(m.Json["ephemeral_message_id"]) == ephemeralId && Long(m.Json["receiver_user"]?["id"]) == receiver))
               ?? throw new ApiException(400, $"Bad Request: message to {action} not found");
    }

    private Chat? FindChat(long? id) => id is null ? null : _chats.GetValueOrDefault(id.Value);

    /// <summary>
    /// The chat named by chat_id, as the bot may reach it: a private chat exists once the user wrote to
    /// the bot, and a group stays reachable while the bot is in it.
    /// </summary>
    private Chat TargetChat(JsonObject p)
    {
        JsonNode? chatId = p["chat_id"];
        Chat? chat = Str(chatId) is { } name && name.StartsWith('@')
            ? _chats.Values.FirstOrDefault(c => "@" + (string?)c.Json["username"] == name)
            : FindChat(Long(chatId));
        if (chat is null)
        {
            throw Long(chatId) is { } id && _users.ContainsKey(id)
                ? new ApiException(403, "Forbidden: bot can't initiate conversation with a user")
                : new ApiException(400, "Bad Request: chat not found");
        }

        if (chat.IsGroup && (string?)chat.Members.GetValueOrDefault(BotId)?["status"] is "left" or "kicked")
        {
            throw new ApiException(403, $"Forbidden: bot is not a member of the {chat.Json["type"]} chat");
        }

        return chat;
    }

    private Chat EnsureChat(JsonNode? node, JsonObject from)
    {
        long id = Long(node?["id"]) ?? Long(from["id"])!.Value;
        if (_chats.TryGetValue(id, out Chat? chat))
        {
            if (chat.IsGroup && (string?)chat.Members.GetValueOrDefault(Long(from["id"])!.Value)?["status"] is null or "left")
            {
                chat.Members[Long(from["id"])!.Value] = new JsonObject { ["status"] = "member" };
            }

            return chat;
        }

        string type = Str(node?["type"]) ?? (id > 0 ? "private" : id < -1_000_000_000_000 ? "supergroup" : "group");
        JsonObject json = new() { ["id"] = id, ["type"] = type };
        if (type == "private")
        {
            if (id != Long(from["id"])!.Value)
            {
                throw new ApiException(400, "Bad Request: a private chat's id is its user's id");
            }

            foreach (string key in new[] { "first_name", "last_name", "username" })
            {
                json[key] = from[key]?.DeepClone();
            }
        }
        else
        {
            json["title"] = Str(node?["title"]) ?? $"Chat {id}";
            if (Str(node?["username"]) is { } username)
            {
                json["username"] = username;
            }

            if (Bool(node?["is_forum"]))
            {
                json["is_forum"] = true;
            }
        }

        foreach ((string key, JsonNode? value) in json.Where(x => x.Value is null).ToList())
        {
            json.Remove(key);
        }

        chat = new Chat(json);
        if (chat.IsGroup)
        {
            chat.Members[Long(from["id"])!.Value] = new JsonObject { ["status"] = "creator", ["is_anonymous"] = false };
        }

        _chats[id] = chat;
        return chat;
    }

    /// <summary>
    /// Keeps a user's fields (given ones replace stored ones) and answers the user as Bot API JSON.
    /// </summary>
    private JsonObject RememberUser(JsonNode? node)
    {
        long id = Long(node?["id"]) ?? throw new ApiException(400, "Bad Request: a user needs an id");
        JsonObject user = _users.GetValueOrDefault(id) ?? new JsonObject { ["id"] = id, ["is_bot"] = id == BotId, ["first_name"] = $"User{id}" };
        foreach (string key in new[] { "is_bot", "first_name", "last_name", "username", "language_code", "is_premium" })
        {
            if (node?[key] is { } value)
            {
                user[key] = value.DeepClone();
            }
        }

        _users[id] = user;
        return UserJson(id);
    }

    private JsonObject UserJson(long id) => id == BotId
        ? BotUser()
        : (JsonObject?)_users.GetValueOrDefault(id)?.DeepClone() ?? throw new ApiException(400, "Bad Request: user not found");

    private JsonObject BotUser(bool getMe = false)
    {
        JsonObject bot = new()
        {
            ["id"] = BotId,
            ["is_bot"] = true,
            ["first_name"] = Setting("name", new JsonObject()) ?? botUsername,
            ["username"] = botUsername,
        };
        if (getMe)
        {
            // These capability flags are fixed here, while the real getMe reflects the bot's
            // configured settings.
            bot["can_join_groups"] = true;
            bot["can_read_all_group_messages"] = false;
            bot["supports_inline_queries"] = true;
        }

        return bot;
    }

    private JsonNode MemberJson(long userId, JsonObject member)
    {
        JsonObject json = (JsonObject)member.DeepClone();
        json["user"] = UserJson(userId);
        return json;
    }

    /// <summary>
    /// True when the bot is the group's creator, or an administrator with the right (any right for null).
    /// </summary>
    private bool BotHas(Chat chat, string? right)
    {
        JsonObject? member = chat.Members.GetValueOrDefault(BotId);
        return (string?)member?["status"] == "creator"
               || ((string?)member?["status"] == "administrator" && (right is null || Bool(member[right])));
    }

    private JsonObject? InlineKeyboard(JsonObject p)
    {
        if (p["reply_markup"]?["inline_keyboard"] is not JsonArray rows)
        {
            return null;
        }

        foreach (JsonNode? button in rows.SelectMany(row => row?.AsArray() ?? []))
        {
            // Only the text and, when present, the byte length of callback_data are checked. The
            // real server also demands exactly one action field per button, such as callback_data
            // or url.
            if (Str(button?["text"]) is null || (Str(button?["callback_data"]) is { } data && Encoding.UTF8.GetByteCount(data) is < 1 or > 64))
            {
                throw new ApiException(400, "Bad Request: BUTTON_DATA_INVALID");
            }
        }

        return new JsonObject { ["inline_keyboard"] = rows.DeepClone() };
    }

    private void AddCaption(JsonObject content, JsonObject p)
    {
        if (p["caption"] is null)
        {
            return;
        }

        (string caption, JsonArray entities) = Format(p, "caption", "caption_entities");
        CheckLength(caption, 1024, "message caption is too long");
        content["caption"] = caption;
        if (entities.Count > 0)
        {
            content["caption_entities"] = entities;
        }
    }

    private static void CheckLength(string text, int max, string tooLong)
    {
        if (text.Length == 0)
        {
            throw new ApiException(400, "Bad Request: message text is empty");
        }

        if (text.Length > max)
        {
            throw new ApiException(400, $"Bad Request: {tooLong}");
        }
    }

    /// <summary>
    /// The text and its entities, parsed from HTML when parse_mode is HTML.
    /// </summary>
    private static (string Text, JsonArray Entities) Format(JsonObject p, string textKey, string entitiesKey)
    {
        string text = Str(p[textKey]) ?? "";
        // Only HTML is parsed here. MarkdownV2 and Markdown, which the real server accepts, fail
        // as unsupported.
        return Str(p["parse_mode"]) switch
        {
            null or "" or "None" => (text, (JsonArray?)p[entitiesKey]?.DeepClone() ?? new JsonArray()),
            { } mode when mode.Equals("HTML", StringComparison.OrdinalIgnoreCase) => ParseHtml(text),
            { } mode => throw new ApiException(400, $"Bad Request: unsupported parse_mode {mode}"),
        };
    }

    /// <summary>
    /// Telegram's HTML subset: entity tags become entities over the plain text (offsets in UTF-16
    /// units), &amp;lt; &amp;gt; &amp;amp; &amp;quot; and numeric references are decoded, and any other tag or an
    /// unbalanced one fails as "can't parse entities".
    /// </summary>
    private static (string Text, JsonArray Entities) ParseHtml(string html)
    {
        StringBuilder text = new();
        List<JsonObject> entities = new();
        Stack<(string Tag, JsonObject? Entity)> open = new();
        int i = 0;
        while (i < html.Length)
        {
            if (html[i] == '&')
            {
                Match reference = Regex.Match(html[i..], @"^&(lt|gt|amp|quot|#\d+|#x[0-9a-fA-F]+);");
                text.Append(reference.Success ? System.Net.WebUtility.HtmlDecode(reference.Value) : "&");
                i += reference.Success ? reference.Length : 1;
                continue;
            }

            if (html[i] != '<')
            {
                text.Append(html[i++]);
                continue;
            }

            int end = html.IndexOf('>', i);
            string byteOffset = $"byte offset {Encoding.UTF8.GetByteCount(html[..i])}";
            Match tag = Regex.Match(end < 0 ? "" : html[(i + 1)..end], @"^(/?)([a-zA-Z][a-zA-Z0-9-]*)(.*)$", RegexOptions.Singleline);
            if (!tag.Success)
            {
                throw new ApiException(400, $"Bad Request: can't parse entities: Unsupported start tag \"{(end < 0 ? "" : html[(i + 1)..end])}\" at {byteOffset}");
            }

            string name = tag.Groups[2].Value.ToLowerInvariant();
            string attributes = tag.Groups[3].Value;
            i = end + 1;
            if (tag.Groups[1].Value == "/")
            {
                if (open.Count == 0 || open.Peek().Tag != name)
                {
                    throw new ApiException(400, $"Bad Request: can't parse entities: Unmatched end tag at {byteOffset}, expected \"</{(open.Count == 0 ? "" : open.Peek().Tag)}>\", found \"</{name}>\"");
                }

                JsonObject? closed = open.Pop().Entity;
                if (closed is not null && text.Length > (int)closed["offset"]!)
                {
                    closed["length"] = text.Length - (int)closed["offset"]!;
                    entities.Add(closed);
                }

                continue;
            }

            string? Attribute(string key)
            {
                Match value = Regex.Match(attributes, key + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s""']+))");
                return value.Success ? System.Net.WebUtility.HtmlDecode(value.Groups[1].Value + value.Groups[2].Value + value.Groups[3].Value) : null;
            }

            string? href = Attribute("href");
            JsonObject? entity = name switch
            {
                "b" or "strong" => new JsonObject { ["type"] = "bold" },
                "i" or "em" => new JsonObject { ["type"] = "italic" },
                "u" or "ins" => new JsonObject { ["type"] = "underline" },
                "s" or "strike" or "del" => new JsonObject { ["type"] = "strikethrough" },
                "tg-spoiler" => new JsonObject { ["type"] = "spoiler" },
                "span" when Attribute("class") == "tg-spoiler" => new JsonObject { ["type"] = "spoiler" },
                "a" when href is not null && Regex.Match(href, @"^tg://user\?id=(\d+)$") is { Success: true } user =>
                    new JsonObject { ["type"] = "text_mention", ["user"] = new JsonObject { ["id"] = long.Parse(user.Groups[1].Value), ["is_bot"] = false, ["first_name"] = "" } },
                "a" => new JsonObject { ["type"] = "text_link", ["url"] = href ?? "" },
                "code" when open.Count > 0 && open.Peek().Tag == "pre" => null,
                "code" => new JsonObject { ["type"] = "code" },
                "pre" => new JsonObject { ["type"] = "pre" },
                "blockquote" => new JsonObject { ["type"] = Regex.IsMatch(attributes, @"\bexpandable\b") ? "expandable_blockquote" : "blockquote" },
                "tg-emoji" => new JsonObject { ["type"] = "custom_emoji", ["custom_emoji_id"] = Attribute("emoji-id") },
                _ => throw new ApiException(400, $"Bad Request: can't parse entities: Unsupported start tag \"{name}\" at {byteOffset}"),
            };
            if (name == "code" && entity is null && Attribute("class") is { } language && language.StartsWith("language-"))
            {
                open.Peek().Entity!["language"] = language["language-".Length..];
            }

            entity?.Add("offset", text.Length);
            open.Push((name, entity));
        }

        if (open.Count > 0)
        {
            throw new ApiException(400, $"Bad Request: can't parse entities: Can't find end tag corresponding to start tag \"{open.Peek().Tag}\"");
        }

        return (text.ToString(), new JsonArray(entities.OrderBy(e => (int)e["offset"]!).ThenByDescending(e => (int)e["length"]!).ToArray<JsonNode>()));
    }

    private string AddFile(byte[] bytes, string folder)
    {
        int number = _nextObjectId++;
        string fileId = $"{folder}-{number}-{Guid.NewGuid():N}";
        // Every file path ends in .jpg whatever bytes were uploaded.
        _files[fileId] = (bytes, $"{folder}/file_{number}.jpg", $"u{number}");
        return fileId;
    }

    /// <summary>
    /// Every photo is answered as a single 320 by 320 size regardless of its bytes. The real server
    /// sends several sizes with the image's actual dimensions.
    /// </summary>
    private JsonArray PhotoSizes(string fileId) => new(new JsonObject
    {
        ["file_id"] = fileId,
        ["file_unique_id"] = _files[fileId].UniqueId,
        ["file_size"] = _files[fileId].Bytes.Length,
        ["width"] = 320,
        ["height"] = 320,
    });

    private string NewQueryId()
    {
        string id = $"{_nextObjectId++}{Random.Shared.Next(100000, 999999)}";
        _queries[id] = null;
        return id;
    }

    private JsonNode StoreSetting(string key, JsonNode? value)
    {
        _botSettings[key] = value;
        return true;
    }

    private string? Setting(string field, JsonObject p) =>
        Str(_botSettings.GetValueOrDefault($"{field}:{Str(p["language_code"])}")) is { Length: > 0 } value
            ? value
            : Str(_botSettings.GetValueOrDefault($"{field}:")) is { Length: > 0 } fallback ? fallback : null;

    private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    private static string? Str(JsonNode? node) => node is JsonValue value
        ? value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString()
        : node?.ToJsonString();

    private static long? Long(JsonNode? node) => node is JsonValue && long.TryParse(Str(node), out long number) ? number : null;

    private static double Double(JsonNode? node) =>
        node is JsonValue && double.TryParse(Str(node), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number)
            ? number
            : throw new ApiException(400, "Bad Request: a number is required");

    private static bool Bool(JsonNode? node) => node is JsonValue && bool.TryParse(Str(node), out bool flag) && flag;
}
