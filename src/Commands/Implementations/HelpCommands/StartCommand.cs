/*
 * Handles /start in private chats. ParseMessage splits the text after the command on underscores
 * and picks a StartType, filling the hand, filter player, chat, token or search values in Model;
 * text that names no enum member is treated as a Base64 payload. ExecuteAsync then routes on
 * Model.Type to the help, history, chat settings or login action, so parsing must run before
 * execution.
 */
using Microsoft.Extensions.Logging;

using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;

using Telegram.Bot;

namespace ALDENO.Commands.Implementations.HelpCommands;

public class StartCommand : AbstractCommand
{
    /// <summary>
    /// Used only to log parse failures in ParseMessage.
    /// </summary>
    private readonly ILogger<StartCommand> _logger;
    private readonly HelpAction _helpSR;
    private readonly HistoryAction _historySR;
    private readonly ChatSettingsAction _chatSettings;
    private readonly LoginAction _loginSR;

    private const string COMMAND_NAME = "/start";

    /// <summary>
    /// Filled by ParseMessage and read by ExecuteAsync; each command object starts with a fresh
    /// instance.
    /// </summary>
    internal StartCommandData Model { get; set; }

    public StartCommand(ILogger<StartCommand> _logger,
        HelpAction _helpSR,
        HistoryAction _historySR,
        ChatSettingsAction _chatSettings,
        LoginAction _loginSR)
    {
        this._logger = _logger;
        this._helpSR = _helpSR;
        this._historySR = _historySR;
        this._chatSettings = _chatSettings;
        this._loginSR = _loginSR;
        Model = new StartCommandData();
    }

    internal override AbstractCommand? ParseMessage()
    {
        Model.Command = Message.GetCommandName(COMMAND_NAME);
        // Returns null unless the message is /start and has both entities and text; Entities[0]
        // below is taken as the command entity.
        if (Model.Command == null || Message.Entities == null || Message.Text == null)
            return null;
        // The payload is everything after the first entity, trimmed. For "/start MyInfo_42_7" it
        // is "MyInfo_42_7", which splits into MyInfo, 42 and 7.
        var text = Message.Text[(Message.Entities[0].Offset + Message.Entities[0].Length)..].Trim();
        var passingParams = text.Split('_', StringSplitOptions.RemoveEmptyEntries);
        // Enum.TryParse ignores case and also accepts numbers, so IsDefined drops numbers that
        // match no member. Anything rejected goes to the else branch.
        if (passingParams.Length > 0 
            && Enum.TryParse(passingParams[0], true, out StartCommandData.StartType mode) 
            && Enum.IsDefined(mode))
        {
            switch (mode)
            {
                // Continuing the example, 42 becomes TargetHandId and 7 becomes FilterPlayerId; a
                // third part that is not an integer leaves the filter unset.
                case StartCommandData.StartType.MyInfo when
                    passingParams.Length > 1 && int.TryParse(passingParams[1], out int targetHandId):
                    Model.TargetHandId = targetHandId;
                    Model.Type = mode;
                    if (passingParams.Length > 2 && int.TryParse(passingParams[2], out int tmpFilterPlayerId))
                        Model.FilterPlayerId = tmpFilterPlayerId;
                    break;
                // MyInfo without a numeric hand id falls back to Default with a warning instead of
                // failing.
                case StartCommandData.StartType.MyInfo:
                    _logger.LogWarning("Unable to parse player id: {text}", text);
                    Model.Type = StartCommandData.StartType.Default;
                    break;
                case StartCommandData.StartType.ChatCoordinates when
                    passingParams.Length > 1 && int.TryParse(passingParams[1], out int chatId):
                    Model.ChatId = chatId;
                    Model.Type = mode;
                    break;
                // A missing or non-numeric chat id gets the same fallback to Default.
                case StartCommandData.StartType.ChatCoordinates:
                    _logger.LogWarning("Unable to parse chat id: {text}", text);
                    Model.Type = StartCommandData.StartType.Default;
                    break;
                case StartCommandData.StartType.Default:
                case StartCommandData.StartType.AboutIdealGame:
                case StartCommandData.StartType.AboutRanking:
                case StartCommandData.StartType.AboutQualifying:
                    Model.Type = mode;
                    break;
                // The second part must parse as a Guid. Unlike the other modes, a bad or missing
                // token throws ArgumentException instead of falling back.
                case StartCommandData.StartType.UserToken when passingParams.Length >= 2 && Guid.TryParse(passingParams[1], out var token):
                    Model.Type = mode;
                    Model.UserToken = token;
                    break;
                case StartCommandData.StartType.UserToken:
                    const string errorMsg = "User token not exists or invalid.";
                    _logger.LogError(errorMsg);
                    throw new ArgumentException(errorMsg);
                // This is reached by defined members not listed above, for example SearchSwitch
                // given as plain text, which this parser accepts only in its Base64 form.
                default:
                    throw new NotImplementedException($"Unexpected behavior for {mode} parameter");
            }
        }
        else
        {
            // An empty payload, as in a bare "/start", means Default. Any other unrecognised text
            // must be a valid Base64 payload, or ParseBase64Parameter throws.
            if (string.IsNullOrWhiteSpace(text))
                Model.Type = StartCommandData.StartType.Default;
            else
                ParseBase64Parameter(text);
        }
        return this;
    }

    private void ParseBase64Parameter(string paramString)
    {
        // The split limit of 2 keeps later '=' signs in the search text: decoded
        // "SearchSwitch=a=b" gives the key SearchSwitch and the search text "a=b".
        var passingParams = Helper.FromBase64Url(paramString).Split('=', 2);
        if (passingParams.Length > 1 && passingParams[0] == StartCommandData.StartType.SearchSwitch.ToString())
        {
            Model.Type = StartCommandData.StartType.SearchSwitch;
            Model.SearchString = passingParams[1];
        }
        else
        {
            // Any other decoded content, including text with no '=', stops parsing with
            // NotImplementedException.
            throw new NotImplementedException("Unexpected Base64 parameter content: " + paramString + ".");
        }
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(BotClient, nameof(BotClient));
        ArgumentNullException.ThrowIfNull(Message, nameof(Message));
        ArgumentNullException.ThrowIfNull(Player, nameof(Player));
        // Logging is turned off before the chat type check, so it stays off even when the command
        // is ignored.
        LogChatLastMessage = false;
        // Only private chats are served; in other chats the method returns without doing anything.
        if (Message.Chat.Type != Telegram.Bot.Types.Enums.ChatType.Private)
            return;
        var action = InitializeAction(_helpSR);
        switch (Model.Type)
        {
            case StartCommandData.StartType.AboutQualifying:
                await action.AboutQualifyingAsync(Message, action.Translation(), cancellationToken);
                break;
            case StartCommandData.StartType.AboutIdealGame:
                await action.AboutIdealGameAsync(Message, action.Translation(), cancellationToken);
                break;
            case StartCommandData.StartType.AboutRanking:
                await action.AboutRankingAsync(Message, action.Translation(), cancellationToken);
                break;
            case StartCommandData.StartType.MyInfo:
                var historyAction = InitializeAction(_historySR);
                var messageIds = new Types.TelegramIds(Message.From!.Id);
                // Parsing sets MyInfo only together with TargetHandId, so on the parsed path this
                // check passes.
                ArgumentNullException.ThrowIfNull(Model.TargetHandId, nameof(Model.TargetHandId));
                // Without a filter player, the unfiltered history call also gets the player and
                // message; with one, the filtered call gets only the hand and player ids.
                if (Model.FilterPlayerId == null)
                    await historyAction
                        .ShowHandHistoryAsync(Player, Model.TargetHandId.Value, messageIds, Message, cancellationToken);
                else
                    await historyAction
                        .ShowHandHistoryFilteredAsync(Model.TargetHandId.Value, Model.FilterPlayerId.Value, 
                                messageIds, cancellationToken);
                break;
            case StartCommandData.StartType.ChatCoordinates:
                await InitializeAction(_chatSettings)
                    .ShowChatLocationAsync(Message, Player, Model, cancellationToken);
                break;
            case StartCommandData.StartType.SearchSwitch:
                await action.SearchSwitchMessage(Player, Model, cancellationToken);
                break;
            case StartCommandData.StartType.UserToken:
                var loginSR = InitializeAction(_loginSR);
                // Parsing sets UserToken whenever it sets this type, so this check fails only if
                // Model was filled some other way.
                ArgumentNullException.ThrowIfNull(Model.UserToken, nameof(Model.UserToken));
                await loginSR.ShowAuthenticationAsync(Player, Model.UserToken.Value, cancellationToken);
                break;
            // This branch covers Default and any type without a case of its own.
            default:
                await action.WelcomeAsync(Message, Model, cancellationToken);
                break;
        }
    }
}
