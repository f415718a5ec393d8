/*
 * Turns incoming Telegram updates into configured command objects: button callbacks, messages and
 * inline queries. It does this by resolving a command type from the dependency container and then
 * chaining the With* calls that attach bot settings, the bot client, the player and the triggering
 * update. Callbacks are routed on the text before the first underscore of their data. Messages are
 * routed first by command name, then by service-message type, and only then by any dialog session
 * saved for the chat and player. Inline queries always yield the name-search command. A null
 * result means no command applies, and callers must expect it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Implementations;
using ALDENO.Commands.Implementations.AdminCommands;
using ALDENO.Commands.Implementations.HelpCommands;
using ALDENO.Commands.Implementations.RTTF;
using ALDENO.Commands.Implementations.Tournaments;
using ALDENO.Commands.Models;
using ALDENO.Core;
using ALDENO.DataProviders.Models;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.Types;

namespace ALDENO.Commands;

public class CommandFactory : ICommandBuilder
{
    /// <summary>
    /// Used only for the warning about callback data that matches no case.
    /// </summary>
    private readonly ILogger<CommandFactory> _logger;
    /// <summary>
    /// Source of every command instance; GetRequiredService throws InvalidOperationException when a
    /// requested type is not registered.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Attached to every command built here, and its BotId tells messages about the bot's own
    /// membership apart from other members' joins.
    /// </summary>
    private readonly ITelegramBotClient _retryBotClient;
    /// <summary>
    /// Holds the saved per-player session state that lets plain replies continue a multi-step
    /// command.
    /// </summary>
    private readonly Dialog _dialog;

    /// <summary>
    /// Parameter names are identical to the field names, so every assignment below must go through
    /// this to reach the field.
    /// </summary>
    public CommandFactory(ILogger<CommandFactory> _logger, IServiceProvider _serviceProvider, ITelegramBotClient _retryBotClient, Dialog _dialog)
    {
        // Without the this prefix the parameter would be assigned to itself and the field would
        // stay null.
        this._logger = _logger;
        this._serviceProvider = _serviceProvider;
        this._retryBotClient = _retryBotClient;
        this._dialog = _dialog;
    }

    /// <summary>
    /// Picks a command from the callback's data prefix and attaches the whole callback query, so
    /// the chosen command still sees the full data string, including any segments after the prefix.
    /// </summary>
    public AbstractCommand? CreateCommand(CallbackQuery callbackQuery, PlayerModel player, BotSettings botSettings)
    {
        ArgumentNullException.ThrowIfNull(player, nameof(player));
        ArgumentNullException.ThrowIfNull(callbackQuery, nameof(callbackQuery));

        AbstractCommand? abstractCommand = null;
        // Only the first underscore-separated segment is compared, case-sensitively and as a
        // whole: "MatchConfirmedAll_7" yields "MatchConfirmedAll" and goes to ConfirmGamesCommand,
        // not ConfirmGameCommand; data with no underscore is compared in full.
        switch (callbackQuery.Data.Split('_')[0])
        {
            // Both prefixes resolve the same command; which one was pressed is still readable from
            // the data on the attached callback query.
            case "MatchConfirmed":
            case "MatchDiscarded":
                abstractCommand = _serviceProvider.GetRequiredService<ConfirmGameCommand>();
                break;
            // Matched as its own whole prefix, so it never falls into the single-game cases above
            // despite sharing their leading text.
            case "MatchConfirmedAll":
            case "MatchDiscardedAll":
                abstractCommand = _serviceProvider.GetRequiredService<ConfirmGamesCommand>();
                break;
            case "SelectGameRevert":
                abstractCommand = _serviceProvider.GetRequiredService<RevertSelectGamesCommand>();
                break;
            case "RevertConfirmed":
                abstractCommand = _serviceProvider.GetRequiredService<RevertGamesCommand>();
                break;
            case "RevertAll":
                abstractCommand = _serviceProvider.GetRequiredService<RevertAllCommand>();
                break;
            case "RevertTournament":
                abstractCommand = _serviceProvider.GetRequiredService<RevertTournamentCommand>();
                break;
            case "BroadcastConfirmed":
                abstractCommand = _serviceProvider.GetRequiredService<BroadcastCommand>();
                break;
            // This bare prefix belongs to the broadcast flow; the profile and chat language
            // buttons use the distinct ShowProfileLanguage, SelectProfileLanguage,
            // ShowChatLanguage and SelectChatLanguage prefixes.
            case "ChangeLanguage":
                abstractCommand = _serviceProvider.GetRequiredService<BroadcastChangeLanguageCommand>();
                break;
            case "BroadcastDiscarded":
                abstractCommand = _serviceProvider.GetRequiredService<BroadcastDiscardedCommand>();
                break;
            case "ForceConfirmed":
                abstractCommand = _serviceProvider.GetRequiredService<ForceConfirmCommand>();
                break;
            case "ForceDiscarded":
                abstractCommand = _serviceProvider.GetRequiredService<ForceConfirmDiscardedCommand>();
                break;
            case "MergeConfirmed":
                abstractCommand = _serviceProvider.GetRequiredService<MergeCommand>();
                break;
            case "MergeDiscarded":
                abstractCommand = _serviceProvider.GetRequiredService<MergeDiscardedCommand>();
                break;
            case "MergeToggleField":
                abstractCommand = _serviceProvider.GetRequiredService<MergeToggleFieldCommand>();
                break;
            case "getHistory":
                abstractCommand = _serviceProvider.GetRequiredService<MyInfoNavigateCommand>();
                break;
            case "getFilteredHistory":
                abstractCommand = _serviceProvider.GetRequiredService<MyInfoNavigateFilteredCommand>();
                break;
            case "LinkRTTF":
                abstractCommand = _serviceProvider.GetRequiredService<AskRttfCommand>();
                break;
            case "UnlinkRTTF":
                abstractCommand = _serviceProvider.GetRequiredService<UnlinkRttfCommand>();
                break;
            case "CheckRTTFProfile":
                abstractCommand = _serviceProvider.GetRequiredService<CheckRttfConfirmationCommand>();
                break;
            case "UseRTTFName":
                abstractCommand = _serviceProvider.GetRequiredService<SwitchUseRttfNameCommand>();
                break;
            case "ShowProfileLanguage":
                abstractCommand = _serviceProvider.GetRequiredService<ShowProfileLanguagesCommand>();
                break;
            case "SelectProfileLanguage":
                abstractCommand = _serviceProvider.GetRequiredService<SelectProfileLanguageCommand>();
                break;
            case "ShowProfileSettings":
                abstractCommand = _serviceProvider.GetRequiredService<ShowProfileSettingsCommand>();
                break;
            case "ShowMainHand":
                abstractCommand = _serviceProvider.GetRequiredService<ShowMainHandCommand>();
                break;
            case "SelectMainHand":
                abstractCommand = _serviceProvider.GetRequiredService<SelectMainHandCommand>();
                break;
            case "ConfirmMainHand":
                abstractCommand = _serviceProvider.GetRequiredService<ConfirmMainHandCommand>();
                break;
            // Case matters here: "SelectChat" opens chat settings, while "selectChatTopInterval"
            // further down goes to the top-list chat selection.
            case "SelectChat":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsShowChatSettingsCommand>();
                break;
            case "ShowChatList":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsShowChatListCommand>();
                break;
            case "ShowInaccessibleChats":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsShowInaccessibleChatsCommand>();
                break;
            case "RecheckChat":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsRecheckInaccessibleChatCommand>();
                break;
            case "ForgetChat":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsForgetChatCommand>();
                break;
            case "AskLocation":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsAskLocationCommand>();
                break;
            case "ConfirmLocation":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsConfirmLocationCommand>();
                break;
            case "CancelLocation":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsCancelLocationCommand>();
                break;
            case "EditChatAdmins":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsShowChatAdminsCommand>();
                break;
            case "AddChatAdmin":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsAddChatAdminCommand>();
                break;
            case "RemoveChatAdmin":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsRemoveChatAdminCommand>();
                break;
            case "ShowChatLanguage":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsShowLanguagesCommand>();
                break;
            case "SelectChatLanguage":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsSelectChatLanguageCommand>();
                break;
            case "SwitchJoinMessages":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsSwitchJoinMessagesCommand>();
                break;
            case "ShowTopSettings":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsShowTopCommand>();
                break;
            case "EditTopInterval":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsSelectTopIntervalCommand>();
                break;
            case "EditTopLimit":
                abstractCommand = _serviceProvider.GetRequiredService<SettingsSelectTopLimitCommand>();
                break;
            case "SelectGameDiscard":
                abstractCommand = _serviceProvider.GetRequiredService<DiscardSelectGameCommand>();
                break;
            case "ConfirmDiscard":
                abstractCommand = _serviceProvider.GetRequiredService<DiscardCommand>();
                break;
            // "ConfirmAll" is the discard flow's confirm-everything button and is unrelated to
            // "MatchConfirmedAll".
            case "ConfirmAll":
                abstractCommand = _serviceProvider.GetRequiredService<DiscardAllCommand>();
                break;
            case "selectChatTopInterval":
                abstractCommand = _serviceProvider.GetRequiredService<TopSelectChatCommand>();
                break;
            case "getPagedTop":
                abstractCommand = _serviceProvider.GetRequiredService<TopNavigateCommand>();
                break;
            // The chat list paging prefix is served by TopBackCommand, the same type that returns
            // from a chat's top list to the list of chats.
            case "GetPagedChats":
                abstractCommand = _serviceProvider.GetRequiredService<TopBackCommand>();
                break;
            case "ConfirmAuthentication":
                abstractCommand = _serviceProvider.GetRequiredService<ConfirmAuthenticationCommand>();
                break;
            case "CancelAuthentication":
                abstractCommand = _serviceProvider.GetRequiredService<CancelAuthenticationCommand>();
                break;
            case "TournamentRegister":
                abstractCommand = _serviceProvider.GetRequiredService<TournamentRegisterCommand>();
                break;
            case "TournamentConfirm":
                abstractCommand = _serviceProvider.GetRequiredService<TournamentConfirmCommand>();
                break;
            // Unmatched prefixes leave the command null; the null-conditional chain below then
            // skips configuration and the caller receives null.
            default:
                _logger.LogWarning($"Unknown callback type received: {callbackQuery.Data}.");
                break;
        }

        // Each With call is applied to the result of the previous one, and the value of the last
        // call is what gets returned.
        return abstractCommand?
            .WithBotSettings(botSettings)
            .WithBotClient(_retryBotClient)
            .WithPlayer(player)
            .WithCallbackQuery(callbackQuery);
    }

    /// <summary>
    /// Builds a command for a message: explicit commands and service messages come first, then the
    /// saved dialog; only commands from the first path are passed through ParseMessageAsync.
    /// </summary>
    public async Task<AbstractCommand?> CreateCommandAsync(Message message, PlayerModel player, BotSettings botSettings)
    {
        ArgumentNullException.ThrowIfNull(message, nameof(message));
        ArgumentNullException.ThrowIfNull(player, nameof(player));
        ArgumentNullException.ThrowIfNull(botSettings, nameof(botSettings));

        // Because this check runs before the dialog lookup, typing a recognised command such as
        // /cancel while a dialog is open reaches that command instead of the dialog.
        if (!TryCreateCommandFromMessage(message, player, botSettings, out AbstractCommand? command))
        {
            // Reached only for messages that are neither recognised commands, service messages nor
            // any bot command; the dialog command is returned without ParseMessageAsync.
            return await CreateCommandFromDialogAsync(message, player, botSettings);
        }

        // Null here means the message was a bot command that no case recognised, so nothing is
        // parsed and null is returned.
        if (command != null)
        {
            // The parsed result replaces the command, so whatever ParseMessageAsync returns,
            // including null, is what the caller gets.
            command = await command.ParseMessageAsync();
        }

        return command;
    }

    /// <summary>
    /// Inline queries carry no player argument, so this command is built without WithPlayer and
    /// always resolves the name-search command.
    /// </summary>
    public AbstractCommand? CreateCommand(InlineQuery inlineQuery, BotSettings botSettings)
    {
        ArgumentNullException.ThrowIfNull(inlineQuery, nameof(inlineQuery));
        ArgumentNullException.ThrowIfNull(botSettings, nameof(botSettings));

        return _serviceProvider.GetRequiredService<SearchByNameCommand>()
            .WithBotSettings(botSettings)
            .WithBotClient(_retryBotClient)
            .WithInlineQuery(inlineQuery);
    }


    /// <summary>
    /// Returns true when the message is claimed here (a known command, a handled service message,
    /// or any other bot command) and false only for plain messages that should go to the dialog
    /// lookup.
    /// </summary>
    private bool TryCreateCommandFromMessage(Message message, PlayerModel player, BotSettings botSettings, out AbstractCommand? command)
    {
        // Gives the out parameter a value on the paths that return without choosing a command.
        command = null;

        switch (message.GetCommandName(null, botSettings.Name))
        {
            case "/new":
                // Counts bot_command entities of any name, so "/new a b /new c d" or even "/new a
                // b /top" has two and selects MultipleNewCommand.
                if (message.Entities.Count(c => c.Type == MessageEntityType.BotCommand) > 1)
                {
                    command = _serviceProvider.GetRequiredService<MultipleNewCommand>();
                    // This break leaves the switch, so the single-game NewCommand below is not
                    // resolved.
                    break;
                }

                command = _serviceProvider.GetRequiredService<NewCommand>();
                break;
            case "/cancel":
                command = _serviceProvider.GetRequiredService<CancelCommand>();
                break;
            case "/top":
                command = _serviceProvider.GetRequiredService<TopCommand>();
                break;
            case "/topp":
                command = _serviceProvider.GetRequiredService<TopPersonalCommand>();
                break;
            case "/myinfo":
                command = _serviceProvider.GetRequiredService<MyInfoCommand>();
                break;
            case "/whois":
                command = _serviceProvider.GetRequiredService<WhoIsCommand>();
                break;
            case "/location":
                command = _serviceProvider.GetRequiredService<TopAskLocationCommand>();
                break;
            case "/start":
                command = _serviceProvider.GetRequiredService<StartCommand>();
                break;
            case "/help":
                command = _serviceProvider.GetRequiredService<HelpCommand>();
                break;
            case "/commands":
                command = _serviceProvider.GetRequiredService<HelpCommandsCommand>();
                break;
            case "/h_new":
                command = _serviceProvider.GetRequiredService<HelpNewCommand>();
                break;
            case "/h_whois":
                command = _serviceProvider.GetRequiredService<HelpWhoisCommand>();
                break;
            case "/h_top":
                command = _serviceProvider.GetRequiredService<HelpTopCommand>();
                break;
            case "/h_revert":
                command = _serviceProvider.GetRequiredService<HelpRevertCommand>();
                break;
            case "/faq":
                command = _serviceProvider.GetRequiredService<HelpFaqCommand>();
                break;
            case "/h_pm":
                command = _serviceProvider.GetRequiredService<HelpNoPmRegistrationsCommand>();
                break;
            case "/h_permissions":
                command = _serviceProvider.GetRequiredService<HelpPermissionsCommand>();
                break;
            case "/h_permissions_screen":
                command = _serviceProvider.GetRequiredService<HelpPermissionsScreenCommand>();
                break;
            case "/h_titles":
                command = _serviceProvider.GetRequiredService<HelpTitlesScreenCommand>();
                break;
            case "/h_bug1":
                command = _serviceProvider.GetRequiredService<HelpBugWithCommandDisplayingCommand>();
                break;
            case "/h_win":
                command = _serviceProvider.GetRequiredService<HelpWinDecreasesRatingCommand>();
                break;
            case "/h_about":
                command = _serviceProvider.GetRequiredService<HelpAboutCommand>();
                break;
            case "/h_import":
                command = _serviceProvider.GetRequiredService<HelpImportCommand>();
                break;
            case "/h_skills":
                command = _serviceProvider.GetRequiredService<HelpSkillsCommand>();
                break;
            case "/h_qualification":
                command = _serviceProvider.GetRequiredService<HelpAboutQualifyingCommand>();
                break;

            // Admin and special commands
            case "/addchat":
                // This switch performs no access check on the player; these cases are resolved
                // exactly like the public ones.
                command = _serviceProvider.GetRequiredService<AddChatCommand>();
                break;
            case "/broadcast":
                command = _serviceProvider.GetRequiredService<BroadcastAskMessageCommand>();
                break;
            case "/import":
                command = _serviceProvider.GetRequiredService<ImportCommand>();
                break;
            case "/forceconfirm":
                command = _serviceProvider.GetRequiredService<ForceConfirmAskCommand>();
                break;
            case "/merge":
                command = _serviceProvider.GetRequiredService<MergeAskCommand>();
                break;
            case "/recalculaterating":
                command = _serviceProvider.GetRequiredService<RecalculateRatingCommand>();
                break;
            case "/removekeyboard":
                command = _serviceProvider.GetRequiredService<RemoveKeyboardCommand>();
                break;
            case "/revert":
                command = _serviceProvider.GetRequiredService<RevertAskCommand>();
                break;
            case "/test":
                command = _serviceProvider.GetRequiredService<TestCommand>();
                break;
            case "/refreshcommands":
                command = _serviceProvider.GetRequiredService<RefreshCommandsCommand>();
                break;
            case "/migratetags":
                command = _serviceProvider.GetRequiredService<MigrateTagsCommand>();
                break;
            case "/backfillrttfcityborn":
                command = _serviceProvider.GetRequiredService<BackfillRttfCityBornCommand>();
                break;
            case "/settings":
                command = _serviceProvider.GetRequiredService<SettingsCommand>();
                break;
            case "/status":
                command = _serviceProvider.GetRequiredService<StatusCommand>();
                break;
            case "/tournament":
                command = _serviceProvider.GetRequiredService<TournamentCommand>();
                break;
            case "/tsubmit":
                command = _serviceProvider.GetRequiredService<TournamentSubmitCommand>();
                break;
            // Service messages are tested in order, and the first match wins.
            default:
                // The == true is needed because the ?.Any call yields null when the message has no
                // new members. Testing for the bot's own id first means a join message that
                // includes the bot goes to ChatMembershipCommand, not RemoveJoinMessageCommand.
                if (message.NewChatMembers?.Any(m => m.Id == _retryBotClient.BotId) == true
                    || message.LeftChatMember?.Id == _retryBotClient.BotId
                    || message.Type is MessageType.GroupChatCreated or MessageType.SupergroupChatCreated)
                {
                    command = _serviceProvider.GetRequiredService<ChatMembershipCommand>();
                    break;
                }

                // Messages about a group moving to or from another chat id are handled by their
                // own command.
                if (message.Type is MessageType.MigrateToChatId or MessageType.MigrateFromChatId)
                {
                    command = _serviceProvider.GetRequiredService<ChatMigrationCommand>();
                    break;
                }

                if (message.Type is MessageType.NewChatTitle)
                {
                    command = _serviceProvider.GetRequiredService<ChatTitleChangedCommand>();
                    break;
                }

                // Reached only when the bot is not among the new members, so these are joins of
                // other users.
                if (message.Type is MessageType.NewChatMembers)
                {
                    command = _serviceProvider.GetRequiredService<RemoveJoinMessageCommand>();
                    break;
                }

                // A bot command that no case matched is still claimed, with a null command, so it
                // is never fed into an open dialog; CreateCommandAsync then returns null.
                if (message.IsCommand())
                {
                    return true;
                }

                // Plain text and other unhandled messages return false, which sends
                // CreateCommandAsync to the dialog session lookup.
                return false;
        }

        // Every case that breaks out of the switch has resolved a command, which receives the same
        // settings, client, player and message as the other paths.
        command = command?
            .WithBotSettings(botSettings)
            .WithBotClient(_retryBotClient)
            .WithPlayer(player)
            .WithMessage(message);

        return true;
    }

    /// <summary>
    /// Creates a desired command based on the command model from the active session.
    /// </summary>
    private async Task<AbstractCommand?> CreateCommandFromDialogAsync(Message message, PlayerModel player, BotSettings botSettings)
    {
        // The session key passed to LoadCommandAsync combines the chat id, the id from
        // GetReplyOrCurrentMessageId, the topic id and the player id, so the lookup depends on
        // which message is being replied to.
        AbstractCommandModel? commandModel = await _dialog.LoadCommandAsync(new TelegramIds(message.Chat.Id, message.GetReplyOrCurrentMessageId(), message.GetTopicId()), player.Id);

        AbstractCommand? command = null;
        // Dispatches on the runtime type of the saved model; a null model or a type with no case
        // leaves the command null, and null is returned.
        switch (commandModel)
        {
            // The variable is typed as AbstractCommand, so a cast is needed to set the typed
            // Model, and it is set before the With calls run.
            case NewCommandData model:
                command = _serviceProvider.GetRequiredService<NewDialogCommand>();
                ((NewDialogCommand)command).Model = model;
                break;
            case BroadcastCommandData model:
                command = _serviceProvider.GetRequiredService<BroadcastDialogCommand>();
                ((BroadcastDialogCommand)command).Model = model;
                break;
            case RttfLinkCommandData model:
                command = _serviceProvider.GetRequiredService<RttfDialogCommand>();
                ((RttfDialogCommand)command).Model = model;
                break;
            case ImportCommandData model:
                command = _serviceProvider.GetRequiredService<ImportDialogCommand>();
                ((ImportDialogCommand)command).Model = model;
                break;
            case LocationCommandData model:
                // A location model that carries a chat id updates that chat's settings; one
                // without a chat id belongs to the top-list location flow.
                if (model.ChatId.HasValue)
                {
                    command = _serviceProvider.GetRequiredService<SettingsUpdateLocationCommand>();
                    ((SettingsUpdateLocationCommand)command).Model = model;
                }
                else
                {
                    command = _serviceProvider.GetRequiredService<TopUpdateLocationCommand>();
                    ((TopUpdateLocationCommand)command).Model = model;
                }
                break;
            case TournamentCreateCommandData model:
                command = _serviceProvider.GetRequiredService<TournamentDialogCommand>();
                ((TournamentDialogCommand)command).Model = model;
                break;
            case TournamentStartCommandData model:
                command = _serviceProvider.GetRequiredService<TournamentStartDialogCommand>();
                ((TournamentStartDialogCommand)command).Model = model;
                break;
            case TournamentSubmitCommandData model:
                command = _serviceProvider.GetRequiredService<TournamentSubmitDialogCommand>();
                ((TournamentSubmitDialogCommand)command).Model = model;
                break;
        }

        // Configured like message commands, but returned without ParseMessageAsync, unlike the
        // command-name path in CreateCommandAsync.
        return command?
            .WithBotSettings(botSettings)
            .WithBotClient(_retryBotClient)
            .WithPlayer(player)
            .WithMessage(message);
    }
}
