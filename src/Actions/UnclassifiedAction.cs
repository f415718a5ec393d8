/*
 * Handles the bot's maintenance and general-purpose commands, plus the Telegram profile-photo
 * refresh for a player. Most maintenance commands first require a super-admin, and usually a
 * private chat. They then work through the repositories, services and Telegram API, and report
 * back to the caller. Replies and side effects that need not finish before the method returns are
 * handed to AddDeferred instead of being awaited. RefreshCommandsAsync sets the static
 * CommandDescription.Culture once per language before reading any description, so the strings it
 * sends follow the language being processed. UpdateAvatarImageAsync runs an interval check, then a
 * per-player lock, then the download, so concurrent or too-frequent calls return without network
 * traffic.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Configuration;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.ExternalRatings.Abstractions;
using ALDENO.ExternalRatings.Models;
using ALDENO.Helpers;
using ALDENO.RatingSystems;
using ALDENO.Services;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;
using ALDENO.Types;
using File = System.IO.File;

namespace ALDENO.Actions;

/// <summary>
/// Gathers unrelated command handlers that share ActionsBase helpers such as IsSuperAdmin,
/// Translation, AddDeferred and SafeRespondPersonalMessage.
/// </summary>
public class UnclassifiedAction : ActionsBase, IUnclassifiedAction
{
    /// <summary>
    /// Dependencies are assigned only in the constructor and are not reassigned anywhere in this
    /// class.
    /// </summary>
    private ILogger<UnclassifiedAction> _logger;
    private ITelegramBotClient _botClient;
    private AldenoConfiguration _configuration;
    private IGameRepository _gameRepository;
    private IChatService _chatService;
    private Dialog _dialog;
    private IDialogRepository _dialogRepository;
    private GameMessageGenerator _gameMessageGenerator;
    private IRatingCalculator _ratingCalculator;
    private ProfileSettingsAction _profileSettingsAction;
    private ISystemService _systemService;
    private IImageStore _imageStore;
    private AvatarUpdateCoordinator _avatarUpdateCoordinator;
    private IPlayerService _playerService;
    private CustomTitle _customTitle;
    private IEphemeralMessenger _ephemeralMessenger;
    private IRttfRepository _rttfRepository;
    private IExternalProfileProvider _externalProfileProvider;

    public UnclassifiedAction(ILogger<UnclassifiedAction> logger, IDbService database, BotSettings botSettings,
        ITelegramBotClient botClient, AldenoConfiguration configuration, IGameRepository gameRepository,
        IChatService chatService, Dialog dialog, IDialogRepository dialogRepository,
        GameMessageGenerator gameMessageGenerator, IRatingCalculator ratingCalculator,
        ProfileSettingsAction profileSettingsAction, ISystemService systemService, IImageStore imageStore,
        AvatarUpdateCoordinator avatarUpdateCoordinator, IPlayerService playerService, CustomTitle customTitle,
        IEphemeralMessenger ephemeralMessenger, IRttfRepository rttfRepository,
        IExternalProfileProvider externalProfileProvider)
        : base(logger, database, botSettings)
    {
        _logger = logger;
        _botClient = botClient;
        _configuration = configuration;
        _gameRepository = gameRepository;
        _chatService = chatService;
        _dialog = dialog;
        _dialogRepository = dialogRepository;
        _gameMessageGenerator = gameMessageGenerator;
        _ratingCalculator = ratingCalculator;
        _profileSettingsAction = profileSettingsAction;
        _systemService = systemService;
        _imageStore = imageStore;
        _avatarUpdateCoordinator = avatarUpdateCoordinator;
        _playerService = playerService;
        _customTitle = customTitle;
        _ephemeralMessenger = ephemeralMessenger;
        _rttfRepository = rttfRepository;
        _externalProfileProvider = externalProfileProvider;
    }

    [System.Obsolete("All users have possibility to link their profiles with RTTF")]
    public async Task ImportRatingAsync(Message message, RatingImportCommandData command, CancellationToken cancellationToken)
    {
        // Only a super-admin may import; anyone else gets a refusal in the chat where the command
        // was sent.
        if (!IsSuperAdmin(message.From))
        {
            await _botClient.RespondInChat(message, Translation().Not_allowed_user, cancellationToken: cancellationToken);
            return;
        }

        // An incomplete command is answered privately, through a deferred message, so a malformed
        // admin command does not add noise to the group chat.
        if (!command.IsFull())
        {
            AddDeferred(SafeRespondPersonalMessage(_botClient, message.From, Translation().Rating_Import_wrong_command_format, cancellationToken));
            return;
        }

        // The previous rating and game count are captured before the import so both old and new
        // values can go into the stored comment and the reply.
        var oldRating = command.Player.Rating;
        var oldGames = command.Player.Games;
        // A false result from the import is reported as a refused repeated import for this player,
        // and no rating comment is written in that case.
        if (await _database.ImportRatingAsync(command.Player.Id, command.RatingNew.Value, command.GamesNew.Value, "N/A", -1, command.Comment, command.Owner))
        {
            // The audit comment records the UTC date, the owner, the new and old rating and game
            // counts, and the free-text comment. For example, it would read "…rating: 1500 (1420),
            // games: 30 (12)…".
            await _database.UpdateRatingCommentAsync(command.Player.Id, $"{DateTime.UtcNow:d}: by {command.Owner}, rating: {command.RatingNew} ({oldRating}), games: {command.GamesNew} ({oldGames}). {command.Comment}");
            await _botClient.RespondInChat(message, string.Format(Translation().Rating_Import_successfull, command.Player.ToHistoryLink(BotName), command.RatingNew, oldRating, RatingName), cancellationToken: cancellationToken);
        }
        else
        {
            await _botClient.RespondInChat(message, string.Format(Translation().Rating_Import_not_allowed_multiple, command.Player.ToHistoryLink(BotName)), cancellationToken: cancellationToken);
        }
    }

    /// <summary>
    /// Recalculate rating for all games.
    /// </summary>
    /// <param name="message">Command</param>
    public async Task RecalculateRatingAsync(Message message, CancellationToken cancellationToken)
    {
        // Recalculation touches every confirmed game, so it is limited to a super-admin in a
        // private chat.
        if (!IsSuperAdmin(message.From) || message.Chat.Type != ChatType.Private)
        {
            await _botClient.RespondInChat(message, Translation().Not_allowed_user, cancellationToken: cancellationToken);
            return;
        }

        AddDeferred(_botClient.SendChatAction(message.Chat.Id, ChatAction.Typing, message.GetTopicId(), cancellationToken: cancellationToken));
        // All confirmed games are loaded once. The same list drives both the recalculation loop
        // and the message refresh below.
        var games = await _gameRepository.GetAllConfirmedGamesAsync();
        _logger.LogInformation($"{games.Count} games to process.");
        // The command text acts as a flag. Text ending in "chatonly" skips recalculation and only
        // re-renders messages. Text ending in "silent" recalculates without re-rendering. Any
        // other text does both.
        if (!message.Text.EndsWith("chatonly", StringComparison.InvariantCultureIgnoreCase))
        {
            // Games are recalculated one at a time and awaited in sequence, so each game's rating
            // update finishes before the next game starts.
            foreach (var game in games)
            {
                await _ratingCalculator.RecoverTournamentGameRatingAsync(game);
                _logger.LogInformation($"Recalculated rating for {game.Id} GameId.");
            }

            // A second typing indicator is sent because the recalculation loop can run longer than
            // one indicator stays visible.
            AddDeferred(_botClient.SendChatAction(message.Chat.Id, ChatAction.Typing, message.GetTopicId(), cancellationToken: cancellationToken));
        }

        if (!message.Text.EndsWith("silent", StringComparison.InvariantCultureIgnoreCase))
        {
            // Only the last 15 games with a confirmation message (tournament games have none) have
            // it re-rendered. Each is reloaded through GetGameAsync so the text shows the rating
            // just recalculated, not the values from the earlier list.
            foreach (var game in games.Where(g => g.TelegramMessageId.HasValue).TakeLast(15))
            {
                // The reload uses the game's own Telegram ids, so the rendered text reflects the
                // ratings written by the loop above.
                var g = await _gameRepository.GetGameAsync(new TelegramIds(game));
                // Edits are deferred and go through SafeEditMessageText. Editing many old messages
                // therefore does not block the reply, and the method name is passed along as
                // context for its logging.
                AddDeferred(_botClient.SafeEditMessageText(_logger, game.Chat?.TelegramChatId, game.TelegramMessageId.Value, _gameMessageGenerator.NewConfirmedGame(g, CultureInfoHelper.GetCultureInfo(g, LanguageCode.en.ToString())), ParseMode.Html, null, LinkPreviewOptions.Disabled, null, $"{nameof(RecalculateRatingAsync)}", cancellationToken: cancellationToken));
            }
        }
        // The final count is the size of the whole confirmed list, even when "chatonly" skipped
        // the recalculation itself.
        AddDeferred(SafeRespondPersonalMessage(_botClient, message.From, $"Rating for {games.Count} games has been recalculated.", cancellationToken));
    }

    /// <summary>
    /// Refresh bot commands.
    /// </summary>
    /// <param name="message">Command</param>
    public async Task RefreshCommandsAsync(Message message, CancellationToken cancellationToken)
    {
        if (!IsSuperAdmin(message.From) || message.Chat.Type != ChatType.Private)
        {
            await _botClient.RespondInChat(message, Translation().Not_allowed_user, cancellationToken: cancellationToken);
            return;
        }

        // The list starts with null so the first pass registers commands with no language code,
        // the default shown to users whose language has no specific entry. Each LanguageCode name
        // follows.
        List<string?> languages = new() { null };
        languages.AddRange(Enum.GetNames<LanguageCode>());
        foreach (var lng in languages)
        {
            // The static culture must be set before any CommandDescription property is read in
            // this iteration; otherwise the descriptions would come from the previous language.
            CommandDescription.Culture = lng == null ? System.Globalization.CultureInfo.InvariantCulture : new System.Globalization.CultureInfo(lng);

            List<BotCommand> commands =
            [
                new BotCommand { Command = "new", Description = CommandDescription.new_description },
                new BotCommand { Command = "top", Description = CommandDescription.top_description },
                new BotCommand { Command = "whois", Description = CommandDescription.whois_description },
                new BotCommand { Command = "help", Description = CommandDescription.help_description },
                new BotCommand { Command = "faq", Description = CommandDescription.faq_description },
                new BotCommand { Command = "import", Description = CommandDescription.import_description },
            ];
            // The group-chat list is published before revert and settings are appended, so
            // ordinary group members never see those two commands.
            await _botClient.SetMyCommands(commands, BotCommandScope.AllGroupChats(), lng, cancellationToken);

            // The same list object is extended here. Chat administrators therefore get every group
            // command plus revert and settings.
            commands.Add(new BotCommand { Command = "revert", Description = CommandDescription.revert_description });
            commands.Add(new BotCommand { Command = "settings", Description = CommandDescription.settings_description });
            // Telegram shows the most specific matching scope. Administrators see this longer
            // list, while other group members keep the AllGroupChats list.
            await _botClient.SetMyCommands(commands, BotCommandScope.AllChatAdministrators(), lng, cancellationToken);

            // A new list is built for private chats, so the group and administrator additions
            // above do not leak into it.
            commands =
            [
                new BotCommand { Command = "myinfo", Description = CommandDescription.myinfo_description },
                new BotCommand { Command = "top", Description = CommandDescription.top_description_private },
                new BotCommand { Command = "settings", Description = CommandDescription.settings_description },
                new BotCommand { Command = "location", Description = CommandDescription.location_description },
                new BotCommand { Command = "faq", Description = CommandDescription.faq_description },
                new BotCommand { Command = "help", Description = CommandDescription.help_description },
                new BotCommand { Command = "commands", Description = CommandDescription.commands_description }
            ];

            // The private list is published before the super-admin extras are appended, for the
            // same reason as the group list.
            await _botClient.SetMyCommands(commands, BotCommandScope.AllPrivateChats(), lng, cancellationToken);

            // These additions go only to the super-admin's chat scope below, so maintenance
            // commands stay out of every other private chat's menu.
            commands.Add(new BotCommand { Command = "revert", Description = CommandDescription.revert_description });
            commands.Add(new BotCommand { Command = "status", Description = CommandDescription.Status_description });
            commands.Add(new BotCommand { Command = "forceconfirm", Description = CommandDescription.ForceConfirm_description });
            commands.Add(new BotCommand { Command = "merge", Description = CommandDescription.Merge_description });
            commands.Add(new BotCommand { Command = "addchat", Description = CommandDescription.AddChat_description });
            commands.Add(new BotCommand { Command = "refreshcommands", Description = CommandDescription.RefreshCommands_description });
            commands.Add(new BotCommand { Command = "migratetags", Description = CommandDescription.MigrateTags_description });
            commands.Add(new BotCommand { Command = "broadcast", Description = CommandDescription.broadcast_description });
            commands.Add(new BotCommand { Command = "removekeyboard", Description = CommandDescription.RemoveKeyboard_description });
            // The scope is the single chat with the configured super-admin id. The full list
            // applies only there.
            await _botClient.SetMyCommands(commands, BotCommandScope.Chat(new ChatId(_botSettings.Configuration.SuperAdmin)), lng, cancellationToken);

            // Name and descriptions are written only when Telegram's current value differs, which
            // avoids a write call for each unchanged language.
            if (await _botClient.GetMyName(lng, cancellationToken) != CommandDescription.Bot_Name)
            {
                await _botClient.SetMyName(CommandDescription.Bot_Name, lng, cancellationToken);
            }

            if (await _botClient.GetMyShortDescription(lng, cancellationToken) != CommandDescription.Bot_Short_description)
            {
                await _botClient.SetMyShortDescription(CommandDescription.Bot_Short_description, lng, cancellationToken);
            }

            if (await _botClient.GetMyDescription(lng, cancellationToken) != CommandDescription.Bot_Description)
            {
                await _botClient.SetMyDescription(CommandDescription.Bot_Description, lng, cancellationToken);
            }
        }

        await _botClient.RespondInChat(message, Translation().Refresh_command_confirm, cancellationToken: cancellationToken);
        _logger.LogInformation("Commands list has been successfully refreshed.");

        // These are the rights proposed when the bot is added as a group administrator. Delete,
        // manage-tags and pin are requested; every other listed right is false.
        ChatAdministratorRights defaultAdministratorRights = new() { CanDeleteMessages = true, CanManageTags = true, CanChangeInfo = false, CanManageChat = false, CanManageTopics = false, CanInviteUsers = false, CanEditMessages = false, CanManageVideoChats = false, CanPinMessages = true, CanPostMessages = false };
        // The false argument applies these defaults to groups, not channels.
        await _botClient.SetMyDefaultAdministratorRights(defaultAdministratorRights, false, cancellationToken);
        await _botClient.RespondInChat(message, Translation().Refresh_rights_confirm, cancellationToken: cancellationToken);
        _logger.LogInformation("Default administrator rights have been successfully refreshed.");
    }

    /// <summary>
    /// Demotes administrators who were promoted only to carry a custom title and, in chats where
    /// the bot can manage tags, writes their title as a native tag instead.
    /// </summary>
    public async Task MigrateTagsAsync(Message message, CancellationToken cancellationToken)
    {
        // Migration demotes members in every allowed chat, so it is limited to a super-admin in a
        // private chat.
        if (!IsSuperAdmin(message.From) || message.Chat.Type != ChatType.Private)
        {
            await _botClient.RespondInChat(message, Translation().Not_allowed_user, cancellationToken: cancellationToken);
            return;
        }

        AddDeferred(_botClient.SendChatAction(message.Chat.Id, ChatAction.Typing, message.GetTopicId(), cancellationToken: cancellationToken));

        // Chats already marked inaccessible are filtered out before any API call is made.
        var chats = (await _chatService.GetAllowedChatsAsync()).Where(ch => !ch.IsInaccessible).ToList();
        int chatsProcessed = 0;
        int chatsFailed = 0;
        int usersDemoted = 0;
        int tagsSet = 0;
        int chatsWithoutTagRight = 0;

        foreach (var chat in chats)
        {
            try
            {
                // Both calls run inside the per-chat try. A chat the bot can no longer read only
                // increments chatsFailed, and the remaining chats are still processed.
                var admins = await _botClient.GetChatAdministrators(chat.TelegramChatId, false, cancellationToken);
                var chatFull = await _botClient.GetChat(chat.TelegramChatId, cancellationToken);
                var defaultPermissions = chatFull.Permissions;
                // JustCustomTitle compares each administrator against the chat's default
                // permissions. Without those permissions the comparison cannot run, so the chat
                // counts as failed and is skipped.
                if (defaultPermissions == null)
                {
                    _logger.LogWarning("Skipping tag migration for chat {Chat}: no default permissions available.", chat.TelegramChatId);
                    chatsFailed++;
                    continue;
                }

                // The bot's own entry among the administrators decides whether tags can be written
                // in this chat.
                var ourMember = admins.FirstOrDefault(m => m.User.Id == _botClient.BotId);
                // The check is true only when the bot is an administrator and has either
                // CanManageTags or CanPinMessages. A missing entry or a non-administrator member
                // yields false.
                bool canManageTags = (ourMember as ChatMemberAdministrator) is { } ourAdmin && (ourAdmin.CanManageTags == true || ourAdmin.CanPinMessages);
                // Chats without the tag right are still processed, but only the demotion happens
                // there; no tag is written.
                if (!canManageTags)
                {
                    chatsWithoutTagRight++;
                }

                // Administrators that hold nothing but a custom title.
                var forcedAdmins = admins.Where(m => CustomTitle.JustCustomTitle(m, defaultPermissions)).ToList();
                // Each member has its own try. One failed demotion or tag write is logged and the
                // loop moves on to the next member, without marking the chat as failed.
                foreach (var member in forcedAdmins)
                {
                    try
                    {
                        // Promoting with every right set to false removes the administrator status
                        // the member held only for the title.
                        await _botClient.PromoteChatMember(
                            chatId: chat.TelegramChatId,
                            userId: member.User.Id,
                            isAnonymous: false,
                            canManageChat: false,
                            canPostMessages: false,
                            canEditMessages: false,
                            canDeleteMessages: false,
                            canManageVideoChats: false,
                            canRestrictMembers: false,
                            canPromoteMembers: false,
                            canChangeInfo: false,
                            canInviteUsers: false,
                            canPinMessages: false,
                            canManageTopics: false,
                            canPostStories: false,
                            canEditStories: false,
                            canDeleteStories: false,
                            canManageDirectMessages: false,
                            canManageTags: false,
                            cancellationToken: cancellationToken);
                        // The counter rises only after the demotion call returns without throwing.
                        usersDemoted++;

                        // The tag is written only after the demotion and only when the bot has the
                        // tag right. If the demotion throws, no tag is attempted for that member.
                        if (canManageTags)
                        {
                            // The player record is fetched or created from the Telegram user, so
                            // members unknown to the database still get an id for the tag update.
                            var player = await member.User.GetOrCreatePlayerAsync(_database, chat.TelegramChatId, cancellationToken);
                            if (await _customTitle.UpdateCustomTitleAsync(chat.TelegramChatId, player.Id, cancellationToken))
                            {
                                tagsSet++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This is logged as a warning and counted nowhere. Failed members
                        // therefore show up only as a gap between the demoted count and the
                        // administrators found.
                        _logger.LogWarning("Failed to set a tag for user {User} in chat {Chat}: {Message}", member.User.Id, chat.TelegramChatId, ex.Message);
                    }
                }

                // A chat counts as processed even if some of its members failed inside the inner
                // loop.
                chatsProcessed++;
            }
            catch (Exception ex)
            {
                // Any exception that escapes the per-member handling, including from
                // GetChatAdministrators or GetChat, lands here and counts the chat as failed.
                _logger.LogWarning("Failed to migrate chat {Chat}: {Message}", chat.TelegramChatId, ex.Message);
                chatsFailed++;
            }
        }

        // Besides going to the log, the summary is sent privately to the super-admin who issued
        // the command.
        string summary = $"Tag migration finished.\n" +
                         $"Chats processed: {chatsProcessed}\n" +
                         $"Chats failed/skipped: {chatsFailed}\n" +
                         $"Chats without CanManageTags (demote only): {chatsWithoutTagRight}\n" +
                         $"Users demoted: {usersDemoted}\n" +
                         $"Tags set: {tagsSet}";
        AddDeferred(SafeRespondPersonalMessage(_botClient, message.From, summary, cancellationToken));
        _logger.LogInformation("Tag migration: processed={Processed}, failed={Failed}, demoted={Demoted}, tagsSet={TagsSet}, noTagRight={NoTagRight}.",
            chatsProcessed, chatsFailed, usersDemoted, tagsSet, chatsWithoutTagRight);
    }

    /// <summary>
    /// One-shot backfill of City/BornYear for already-linked RTTF profiles. Reloads each pending
    /// rttf.ru profile and writes City/BornYear; rows already filled are skipped on a re-run.
    /// </summary>
    public async Task BackfillRttfCityBornAsync(Message message, CancellationToken cancellationToken)
    {
        // The backfill makes many outbound profile requests, so it is limited to a super-admin in
        // a private chat.
        if (!IsSuperAdmin(message.From) || message.Chat.Type != ChatType.Private)
        {
            await _botClient.RespondInChat(message, Translation().Not_allowed_user, cancellationToken: cancellationToken);
            return;
        }

        AddDeferred(_botClient.SendChatAction(message.Chat.Id, ChatAction.Typing, message.GetTopicId(), cancellationToken: cancellationToken));

        // Only confirmed links still missing City or BornYear are returned, which lets a later run
        // resume where an aborted one stopped.
        var pending = await _rttfRepository.GetConfirmedRttfPlayersMissingCityBornAsync(cancellationToken);
        // The same two seconds serve as the pause between profiles and as the base step for retry
        // backoff.
        var throttle = TimeSpan.FromSeconds(2);

        int updated = 0;
        int dataSkipped = 0;
        int processed = 0;
        // This counts profiles in a row that failed with an error other than IncorrectId. Any
        // success resets it to zero.
        int consecutiveBlocks = 0;
        bool aborted = false;
        int stoppedAtRttfId = 0;

        foreach (var row in pending)
        {
            int playerId = row.PlayerId;
            int rttfUserId = row.RttfUserId;
            // Cancellation is checked before each profile so a stopped run does not start another
            // network call.
            cancellationToken.ThrowIfCancellationRequested();

            // Each profile gets up to three attempts. With a two-second base the waits are 2 s
            // after the first failure and 4 s after the second, so one failing profile can take
            // about 6 s plus request time.
            var (profile, error) = await LoadRttfProfileWithRetriesAsync(rttfUserId, retries: 3, backoff: throttle, cancellationToken);
            if (profile != null)
            {
                // A successful load resets the block counter, so three failures split up by
                // successes never trigger the abort.
                consecutiveBlocks = 0;
                await _rttfRepository.UpdateRttfCityBornAsync(playerId, profile.City, profile.BornYear, cancellationToken);
                updated++;
                _logger.LogInformation("RTTF backfill: profile {RttfId} (player {PlayerId}) updated (city={City}, bornYear={BornYear}).",
                    rttfUserId, playerId, profile.City, profile.BornYear);
            }
            else if (error == LoadProfileError.IncorrectId)
            {
                // A profile id the provider reports as incorrect is a data problem, not a block.
                // It is skipped and does not count toward the abort.
                dataSkipped++;
                _logger.LogWarning("RTTF backfill: profile {RttfId} (player {PlayerId}) not found, skipped.", rttfUserId, playerId);
            }
            else
            {
                // Network-type failures accumulate. For example, fail, fail, success, fail leaves
                // the counter at 1, not 3.
                consecutiveBlocks++;
                _logger.LogWarning("RTTF backfill: profile {RttfId} (player {PlayerId}) failed with {Error} ({Count} in a row).",
                    rttfUserId, playerId, error, consecutiveBlocks);
                // The third failure in a row stops the whole run and remembers that profile id for
                // the report. The loop is left before processed is incremented.
                if (consecutiveBlocks >= 3)
                {
                    aborted = true;
                    stoppedAtRttfId = rttfUserId;
                    break;
                }
            }

            // Progress counts only profiles that did not abort the run, including data-skipped
            // ones.
            processed++;
            // A progress message goes out every 30 profiles, at 30, 60, 90 and so on.
            if (processed % 30 == 0)
            {
                AddDeferred(SafeRespondPersonalMessage(_botClient, message.From,
                    $"RTTF city/born backfill in progress: {processed}/{pending.Count} processed " +
                    $"(updated: {updated}, data-skipped: {dataSkipped}).", cancellationToken));
            }

            // The throttle runs after every profile, success or not, so requests stay at least two
            // seconds apart.
            await Task.Delay(throttle, cancellationToken);
        }

        // On abort, "remaining" is the candidates minus updated and data-skipped. For example,
        // with 100 candidates, 40 updated and 5 skipped it reports 55. Failed profiles are still
        // in that remainder.
        var summary = aborted
            ? $"RTTF city/born backfill ABORTED (suspected rttf.ru blocking) at profile {stoppedAtRttfId}.\n" +
              $"Updated: {updated}, data-skipped: {dataSkipped}, remaining: {pending.Count - updated - dataSkipped}.\n" +
              $"Re-run later to resume — already-filled rows are skipped."
            : $"RTTF city/born backfill finished.\n" +
              $"Candidates: {pending.Count}, updated: {updated}, data-skipped: {dataSkipped}.";

        AddDeferred(SafeRespondPersonalMessage(_botClient, message.From, summary, cancellationToken));
        _logger.LogInformation("RTTF backfill: candidates={Candidates}, updated={Updated}, dataSkipped={DataSkipped}, aborted={Aborted}.",
            pending.Count, updated, dataSkipped, aborted);
    }

    /// <summary>
    /// Wraps TryLoadProfileAsync() with a small retry-on-transient-error loop. Returns the
    /// final outcome after all attempts; the caller distinguishes by (profile != null) vs
    /// (error == IncorrectId) vs any other error.
    /// </summary>
    private async Task<(ALDENO.ExternalRatings.Models.ExternalProfile? profile, ALDENO.ExternalRatings.Abstractions.LoadProfileError error)> LoadRttfProfileWithRetriesAsync(
        int rttfUserId, int retries, TimeSpan backoff, CancellationToken cancellationToken)
    {
        // The None initial value is returned only if retries is zero and the loop never runs.
        LoadProfileError lastError = LoadProfileError.None;
        for (int attempt = 0; attempt < retries; attempt++)
        {
            var (profile, error) = await _externalProfileProvider.TryLoadProfileAsync(rttfUserId, cancellationToken);
            // A loaded profile or an IncorrectId result ends the loop at once. Retrying cannot
            // change an incorrect id.
            if (profile != null || error == LoadProfileError.IncorrectId)
            {
                return (profile, error);
            }
            lastError = error;
            // No delay follows the last attempt, so the caller is not held up after the final
            // failure.
            if (attempt < retries - 1)
            {
                // The delay grows linearly with the attempt number: backoff×1, then backoff×2.
                await Task.Delay(backoff * (attempt + 1), cancellationToken);
            }
        }
        // After all attempts fail, the last error seen is returned, so the caller classifies the
        // outcome by the final attempt's error.
        return (null, lastError);
    }

    public async Task TestAsync(Message message, CancellationToken cancellationToken)
    {
        // The chat id is fixed in code. The method reads only that one chat's administrators.
        long chatId = -1001551936872;
        var admins = await _botClient.GetChatAdministrators(chatId, false, cancellationToken);
        // The GetChat result is discarded; the call only has to complete before the list is built.
        await _botClient.GetChat(chatId, cancellationToken);

        string text = "Список пользователей на удаление:\n";
        // Only administrators whose first name is null or empty are listed, each as an HTML user
        // link on its own line.
        foreach (var member in admins.Where(m => string.IsNullOrEmpty(m.User.FirstName)))
        {
            text = text + "\n" + member.User.ToUserLink();
        }

        // The list goes to the sender's private chat as HTML, because the user links are markup.
        await _botClient.SendMessage(message.From.Id, text, ParseMode.Html, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Get current system status with extensive data.
    /// </summary>
    /// <param name="message">Command</param>
    public async Task SystemStatusAsync(Message message, CancellationToken cancellationToken)
    {
        // Status is read without any permission check, so any user may request it.
        var status = await _systemService.GetSystemStatusAsync();
        var str = Translation(CultureInfoHelper.GetCultureInfo(message.From)).SystemStatus_text;
        // The translation's format placeholders are filled in this order: environment, version,
        // database status, RTTF proxy flag, timestamp.
        var text = string.Format(str,
            status.EnvironmentName,
            status.Version,
            status.DatabaseStatus,
            status.UseRttfProxy,
            status.Timestamp);

        // In groups the triggering command is removed when removal is enabled, which keeps only
        // the status reply visible.
        if (ActionsBase.IsRemoveCommandAllowed() && message.Chat.Type != ChatType.Private)
        {
            AddDeferred(_botClient.TryRemoveMessage(_logger, message, cancellationToken));
        }

        // The status goes out as an ephemeral message. If that is not possible, the fallback sends
        // it visibly with a notice.
        await _ephemeralMessenger.SendAsync(message, text, EphemeralFallback.VisibleWithNotice, cancellationToken);
    }

    /// <summary>
    /// Removes the legacy reply keyboard.
    /// </summary>
    /// <param name="message">Command</param>
    public void RemoveKeyboard(Message message, CancellationToken cancellationToken)
    {
        // Sending any message with ReplyKeyboardRemove clears the custom reply keyboard for that
        // chat. The message is deferred, so the method returns without awaiting it.
        AddDeferred(_botClient.SendMessage(message.Chat.Id, "Attempt to remove the keyboard.", messageThreadId: message.GetTopicId(), replyMarkup: new ReplyKeyboardRemove(), linkPreviewOptions: LinkPreviewOptions.Disabled, cancellationToken: cancellationToken));
    }

    public async Task CancelCurrentDialogAsync(Message message, PlayerModel player, CancellationToken cancellationToken)
    {
        // Chat, topic and player together identify the dialog to cancel, so a dialog in another
        // topic of the same chat is left untouched.
        var chatId = message.Chat.Id;
        int? topicId = message.GetTopicId();
        // Only the most recent active dialog is cancelled; older active dialogs for the same
        // player stay as they are.
        var dialog = await _dialogRepository.FindLatestActiveDialogAsync(chatId, topicId, player.Id);
        var cancelDeleted = false;
        if (dialog != null)
        {
            // The ids carry the dialog's receiver and ephemeral message, so LoadCommandAsync and
            // CompleteAsync address the same message the dialog was shown in.
            var ids = new TelegramIds(chatId, dialog.TelegramMessageId, dialog.TelegramTopicId)
            {
                ReceiverUserId = dialog.ReceiverUserId,
                EphemeralMessageId = dialog.EphemeralMessageId
            };
            // If no command can be loaded for the dialog, nothing is completed or deleted, and
            // cancelDeleted stays false.
            var abstractCommandModel = await _dialog.LoadCommandAsync(ids, player.Id);
            if (abstractCommandModel != null)
            {
                _logger.LogInformation("The dialog was canceled.");
                // Completing the dialog with its own message id is what marks it finished and no
                // longer active.
                await _dialog.CompleteAsync(ids, ids.MessageId, abstractCommandModel, player.Id);
                cancelDeleted = true;
                // The receiver falls back from the dialog's stored user to the player's Telegram
                // id, then to 0 when neither is known.
                AddDeferred(_ephemeralMessenger.DeleteAsync(chatId, dialog.TelegramMessageId, dialog.ReceiverUserId ?? player.TelegramUserId ?? 0, dialog.EphemeralMessageId, cancellationToken));

                // Cancelling an RTTF link dialog returns the player to the personal settings
                // screen the dialog was opened from.
                if (abstractCommandModel is RttfLinkCommandData)
                {
                    await _profileSettingsAction.ShowPersonalSettingsAsync(message, player, cancellationToken);
                }
            }
        }

        // The user's cancel command is removed only when a dialog was actually cancelled or none
        // existed. If a dialog was found but its command could not be loaded, the command message
        // stays.
        if (IsRemoveCommandAllowed() && (cancelDeleted || dialog == null))
        {
            // delete the ephemeral message
            if (message.EphemeralMessageId is not null)
            {
                // A command that arrived as an ephemeral message is deleted through the ephemeral
                // messenger, addressed to its receiver, because it has no ordinary message id to
                // remove.
                AddDeferred(_ephemeralMessenger.DeleteAsync(chatId, null, message.ReceiverUser.Id, message.EphemeralMessageId, cancellationToken));
            }
            else
            {
                // Remove the user's command message.
                AddDeferred(_botClient.TryRemoveMessage(_logger, chatId, message.Id, cancellationToken));
            }
        }
    }

    public async Task RemoveJoinMessageAsync(Message message, CancellationToken cancellationToken)
    {
        // Chats without stored info return null and keep their join messages.
        var chat = await _chatService.GetChatInfoAsync(message.Chat.Id);
        // Join messages are removed only where the chat's settings ask for it.
        if (chat != null && chat.RemoveJoinMessages)
        {
            AddDeferred(_botClient.TryRemoveMessage(_logger, message, cancellationToken));
            _logger.LogInformation($"{BotName}: Removing join message in chat \"{message.Chat.Title}\"");
        }
    }

    public async Task UpdateAvatarImageAsync(PlayerModel player, CancellationToken cancellationToken)
    {
        // The HasImages value logged here only says whether the player already has a stored
        // avatar; it plays no part in the decision.
        _logger.LogDebug("Entry - PlayerId: {PlayerId}, TelegramUserId: {TelegramUserId}, HasImages: {HasImages}",
            player.Id, player.TelegramUserId, player.Images.Any(i => i.Type == ImageType.Avatar));

        // Skip if player doesn't have TelegramUserId
        if (player.TelegramUserId == null)
        {
            _logger.LogDebug("[UpdateAvatar] Skipping - TelegramUserId is null - PlayerId: {PlayerId}", player.Id);
            return;
        }

        // CRITICAL: Check lastAvatarCheck FIRST before doing ANY network operations
        // Only fetch avatars if needed for the current event (check interval reached)
        if (player.LastAvatarCheck.HasValue)
        {
            // The interval is measured in UTC, matching how the check time is compared here. A
            // player never checked has no value and goes straight on.
            var timeSinceLastCheck = DateTime.UtcNow - player.LastAvatarCheck.Value;
            // For example, with a 24-hour interval, a check 10 hours ago returns here, while one
            // 30 hours ago proceeds.
            if (timeSinceLastCheck < _configuration.AvatarUpdateInterval)
            {
                _logger.LogDebug("Skipping - Check interval not reached - PlayerId: {PlayerId}, TimeSinceCheck: {TimeSinceCheck}, RequiredInterval: {RequiredInterval}",
                    player.Id, timeSinceLastCheck, _configuration.AvatarUpdateInterval);
                return;
            }
            _logger.LogDebug("Check interval reached - PlayerId: {PlayerId}, TimeSinceCheck: {TimeSinceCheck}", player.Id, timeSinceLastCheck);
        }

        // Try to acquire lock for this player - prevents concurrent updates
        using var updateLock = await _avatarUpdateCoordinator.TryAcquireLockAsync(player.Id, cancellationToken);
        // A null lock means another call is already updating this player. This call simply returns
        // and leaves that update to finish.
        if (updateLock == null)
        {
            _logger.LogDebug("Skipping - Update already in progress for PlayerId: {PlayerId}", player.Id);
            return;
        }

        // All checks passed - proceed with fetching and updating avatar

        try
        {
            _logger.LogDebug("Fetching user profile photos - PlayerId: {PlayerId}, TelegramUserId: {TelegramUserId}",
                player.Id, player.TelegramUserId.Value);
            // The linked source cancels on either the caller's token or the 30-second limit. The
            // limit covers only the Telegram calls that use timeoutCts.Token.
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutCts.CancelAfter(TimeSpan.FromSeconds(30)); // Add timeout to network operations

            var imagesStartTime = DateTime.UtcNow;
            // Only the first, most recent profile photo is requested. Its sizes are then sorted by
            // FileSize and the smallest is taken.
            var userProfilePhotos = await _botClient.GetUserProfilePhotos(player.TelegramUserId.Value, offset: 0, limit: 1, cancellationToken: timeoutCts.Token);
            var imagesDuration = DateTime.UtcNow - imagesStartTime;
            _logger.LogDebug("Fetched profile photos - PlayerId: {PlayerId}, TotalCount: {TotalCount}, Duration: {Duration}ms",
                player.Id, userProfilePhotos?.TotalCount, imagesDuration.TotalMilliseconds);

            // With no photo the check time is still recorded, so the next attempt waits a full
            // interval instead of querying Telegram again at once.
            if (userProfilePhotos == null || userProfilePhotos.TotalCount == 0)
            {
                _logger.LogInformation("{player} has no available avatars.", player);
                // Update lastAvatarCheck even if no avatars exist to respect check interval
                await _playerService.UpdateLastAvatarCheckAsync(player.Id, cancellationToken);
                return;
            }

            // Get the smallest photo size.
            var avatar = userProfilePhotos.Photos.First().OrderBy(x => x.FileSize).First();
            var avatarFileId = avatar.FileId;
            var avatarUniqueId = avatar.FileUniqueId;

            // Check if avatar should be updated (compare by FileUniqueId to detect changes)
            _logger.LogDebug("Current avatar FileUniqueId: {FileUniqueId} - PlayerId: {PlayerId}",
                avatarUniqueId, player.Id);

            // The FileUniqueId is compared with the stored one. An unchanged photo is not
            // downloaded, but the check time is refreshed.
            if (!await _playerService.ShouldUpdateAvatarAsync(player.Id, avatarUniqueId, cancellationToken))
            {
                _logger.LogInformation("Avatar unchanged (same FileUniqueId) - skipping update for {player}", player);
                await _playerService.UpdateLastAvatarCheckAsync(player.Id, cancellationToken);
                return; // Avatar hasn't changed - no need to update
            }

            _logger.LogInformation("Updating avatar for {player}.", player);
            _logger.LogDebug("Getting file info - PlayerId: {PlayerId}, FileId: {FileId}", player.Id, avatarFileId);

            var fileInfoStartTime = DateTime.UtcNow;
            // GetFile supplies the file path that DownloadFile needs; the file id alone cannot be
            // downloaded.
            var file = await _botClient.GetFile(avatarFileId, timeoutCts.Token);
            var fileInfoDuration = DateTime.UtcNow - fileInfoStartTime;
            _logger.LogDebug("Got file info - PlayerId: {PlayerId}, FileSize: {FileSize}, Duration: {Duration}ms",
                player.Id, file.FileSize, fileInfoDuration.TotalMilliseconds);

            // The image is buffered in memory so the store receives a seekable stream it can read
            // from the start.
            using var memoryStream = new MemoryStream();

            _logger.LogDebug("Downloading file - PlayerId: {PlayerId}, FilePath: {FilePath}", player.Id, file.FilePath);
            var downloadStartTime = DateTime.UtcNow;
            await _botClient.DownloadFile(file, memoryStream, timeoutCts.Token);
            var downloadDuration = DateTime.UtcNow - downloadStartTime;
            _logger.LogDebug("Downloaded file - PlayerId: {PlayerId}, Size: {Size} bytes, Duration: {Duration}ms",
                player.Id, memoryStream.Length, downloadDuration.TotalMilliseconds);

            memoryStream.Position = 0; // Reset stream position before storing

            _logger.LogDebug("Setting avatar image - PlayerId: {PlayerId}", player.Id);
            var storeStartTime = DateTime.UtcNow;
            // The unique id is stored with the image so the next ShouldUpdateAvatarAsync call can
            // detect an unchanged photo. This call uses the caller's token, not the 30-second one.
            await _imageStore.SetAvatarImageAsync(player.Id, memoryStream, avatarUniqueId, cancellationToken);

            var storeDuration = DateTime.UtcNow - storeStartTime;
            _logger.LogDebug("Avatar stored - PlayerId: {PlayerId}, Duration: {Duration}ms",
                player.Id, storeDuration.TotalMilliseconds);

            // Update lastAvatarCheck timestamp after successful update
            await _playerService.UpdateLastAvatarCheckAsync(player.Id, cancellationToken);

            // The total runs from the first Telegram request, so it includes the fetch, download
            // and store steps.
            var totalDuration = DateTime.UtcNow - imagesStartTime;
            _logger.LogDebug("Exit - PlayerId: {PlayerId}, TotalDuration: {TotalDuration}ms",
                player.Id, totalDuration.TotalMilliseconds);
        }
        catch (OperationCanceledException ex) when (ex.CancellationToken.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            // This branch runs only when the 30-second limit fired and the caller did not cancel.
            // The timeout is logged without rethrowing, and the check time is not updated, so the
            // next call tries again.
            _logger.LogWarning("Timeout after 30s - PlayerId: {PlayerId}, TelegramUserId: {TelegramUserId}",
                player.Id, player.TelegramUserId.Value);
        }
        catch (Exception ex)
        {
            // Every other failure is logged and rethrown, including cancellation requested by the
            // caller, and the check time stays unchanged.
            _logger.LogError(ex, "Failed to update avatar - PlayerId: {PlayerId}, TelegramUserId: {TelegramUserId}",
                player.Id, player.TelegramUserId.Value);
            // The lock's using scope still releases it when the exception leaves the method.
            throw;
        }
    }
}
