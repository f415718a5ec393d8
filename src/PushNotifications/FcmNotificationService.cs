using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FirebaseAdmin.Messaging;
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Translations;
using Message = FirebaseAdmin.Messaging.Message;

namespace ALDENO.PushNotifications;

/// <summary>
///  Firebase Cloud Messaging push-notification service
/// </summary>
public class FcmNotificationService : IFcmNotificationService
{
    #region Construction

    /// <summary>
    ///  Constructor
    /// </summary>
    /// <param name="_logger"></param>
    /// <param name="_playerRepository"></param>
    public FcmNotificationService(ILogger<FcmNotificationService> _logger, IPlayerRepository _playerRepository)
    {
        logger = _logger;
        playerRepository = _playerRepository;
    }

    #endregion Construction

    #region Methods

    /// <summary>
    /// Sends notification to single device
    /// </summary>
    /// <param name="targetToken"></param>
    /// <param name="title"></param>
    /// <param name="text"></param>
    /// <param name="pushType"></param>
    /// <param name="platform"></param>
    /// <param name="cancellationToken"></param>
    /// <param name="extraData"></param>
    /// <returns>Message ID or null if message not send</returns>
    public virtual async Task<string> SendNotificationAsync(string targetToken, string title, string text,
                                                            PushType pushType = PushType.Information,
                                                            FcmPlatform platform = FcmPlatform.Unknown,
                                                            CancellationToken cancellationToken = default,
                                                            IReadOnlyDictionary<string, string>? extraData = null)
    {
        // Caller keys go in last and overwrite same-named built-in keys, so a caller passing
        // "aldeno.type" replaces the push type the client switches on.
        Dictionary<string, string> data = BuildData(pushType, extraData);

        // For web tokens the message carries no Notification block, so title and body travel only
        // as "aldeno.title" and "aldeno.body" in the data; the web client must read them from there to
        // show anything.
        if (platform == FcmPlatform.Web) // Web devices get title and body in the data payload instead of the Notification block
        {
            // These writes happen after BuildData, so for web devices they override any
            // "aldeno.title" or "aldeno.body" the caller put in extraData.
            data[TITLE] = title;
            data[BODY] = text;
        }

        // Unknown, and every platform except Web, gets the Notification block, so the system tray
        // shows the title and body.
        Message message = new()
        {
            Token = targetToken,
            Notification = platform == FcmPlatform.Web
                ? null
                : new Notification { Title = title, Body = text },
            Data = data
        };

        // Failures never throw from here; a null ID is the only sign the push was not delivered.
        return await SendAsync(message, targetToken, cancellationToken);
    }

    /// <summary>
    /// Sends data-only (silent) push to a single device. No notification UI is shown — the client receives the values as a Dictionary and decides what to do.
    /// </summary>
    /// <param name="targetToken"></param>
    /// <param name="pushType"></param>
    /// <param name="extraData"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>Message ID or null if not send</returns>
    public virtual async Task<string?> SendDataOnlyAsync(string targetToken, PushType pushType,
                                                         IReadOnlyDictionary<string, string>? extraData = null,
                                                         CancellationToken cancellationToken = default)
    {
        // With no Notification block no UI is shown whatever the platform, which is why the
        // platform is not a parameter here.
        Message message = new()
        {
            Token = targetToken,
            Data = BuildData(pushType, extraData)
        };

        return await SendAsync(message, targetToken, cancellationToken);
    }

    /// <summary>
    /// Builds full FCM data payload: pushType + category + caller's custom keys.
    /// </summary>
    private static Dictionary<string, string> BuildData(PushType pushType, IReadOnlyDictionary<string, string>? extraData)
    {
        // The type key is always present, so a client can always tell what kind of push arrived,
        // even with no extra data.
        Dictionary<string, string> dict = new()
        {
            { MESSAGE_TYPE, pushType.ToString() }
        };

        // The category is added only when the push type maps to one; clients must tolerate a
        // missing "aldeno.category" key.
        PushCategory? category = pushType.GetCategory();
        if (category is not null)
        {
            dict[CATEGORY] = category.ToString()!;
        }

        if (extraData is not null)
        {
            // Later keys win: a caller key equal to "aldeno.type" or "aldeno.category" overwrites the
            // value set above.
            foreach (KeyValuePair<string, string> kvp in extraData)
            {
                dict[kvp.Key] = kvp.Value;
            }
        }

        return dict;
    }

    /// <summary>
    /// Calls FirebaseMessaging.SendAsync, handles inactive-token cleanup. Returns message ID or null on errors.
    /// </summary>
    private async Task<string?> SendAsync(Message message, string targetToken,
                                          CancellationToken cancellationToken)
    {
        try
        {
            // Uses the process-wide default Firebase app, so the Firebase SDK must be set up with
            // default credentials before the first send.
            return await FirebaseMessaging.DefaultInstance.SendAsync(message, cancellationToken);
        }
        catch (FirebaseMessagingException fmEx) when (fmEx.ErrorCode == FirebaseAdmin.ErrorCode.NotFound)
        {
            // FCM returns NotFound for a token that is no longer registered; the token is marked
            // inactive so it can be left out of later sends.
            logger.LogInformation("Inactive FCM token detected: {token}", targetToken);
            // If this repository call throws, the exception escapes the filter clause, so the
            // general catch below does not see it and it reaches the caller.
            await playerRepository.SetInactiveFcmTokenAsync(targetToken, cancellationToken);
            return null;
        }
        catch (Exception ex)
        {
            // Only the message is logged, not the exception object, so the stack trace is lost.
            // Returning null keeps one bad device from failing a whole fan-out.
            logger.LogError("Unexpected error on sending Push notification: {error}", ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Send the same message to multiple recipients with bounded parallelism.
    /// </summary>
    private Task FanOutAsync(IReadOnlyCollection<FcmToken> tokens, string title, string text,
                             PushType pushType, CancellationToken cancellationToken,
                             IReadOnlyDictionary<string, string>? extraData = null)
    {
        // An empty list ends here without setting up a parallel loop.
        if (tokens.Count == 0)
        {
            return Task.CompletedTask;
        }

        // At most 10 sends run at once, no matter how many devices are listed.
        ParallelOptions opts = new() { MaxDegreeOfParallelism = MaxSendConcurrency };

        return Parallel.ForEachAsync(
            tokens,
            opts,
            async (token, _) =>
            {
                // The caller's token is passed rather than the loop's own token, so one failing
                // send does not cancel the rest. SendAsync swallows its own errors, so one device
                // cannot stop the loop.
                await SendNotificationAsync(token.Token, title, text, pushType, token.Platform, cancellationToken, extraData);
            });
    }

    /// <summary>
    /// Notify player about new game request
    /// </summary>
    /// <param name="player"></param>
    /// <param name="game"></param>
    /// <param name="title"></param>
    /// <param name="text"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendNewGameNotificationAsync(PlayerModel player, GameModel game,
                                                   string title, string text, CancellationToken cancellationToken = default)
    {
        // Every device of the player gets the push; the game argument is not put into the payload.
        List<FcmToken> tokens = await playerRepository.GetFcmTokensAsync(player, cancellationToken);
        await FanOutAsync(tokens, title, text, PushType.NewGame, cancellationToken);
    }

    /// <summary>
    /// Notify player about game request has confirmed
    /// </summary>
    /// <param name="player"></param>
    /// <param name="game"></param>
    /// <param name="title"></param>
    /// <param name="text"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendConfirmedGameNotificationAsync(PlayerModel player, GameModel game,
                                                         string title, string text, CancellationToken cancellationToken)
    {
        List<FcmToken> tokens = await playerRepository.GetFcmTokensAsync(player, cancellationToken);
        await FanOutAsync(tokens, title, text, PushType.GameConfirmed, cancellationToken);
    }

    /// <summary>
    /// Notify player about game was discarded
    /// </summary>
    /// <param name="player"></param>
    /// <param name="game"></param>
    /// <param name="title"></param>
    /// <param name="text"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendDiscardedGameNotificationAsync(PlayerModel player, GameModel game,
                                                         string title, string text, CancellationToken cancellationToken)
    {
        List<FcmToken> tokens = await playerRepository.GetFcmTokensAsync(player, cancellationToken);
        await FanOutAsync(tokens, title, text, PushType.GameDiscarded, cancellationToken);
    }

    /// <summary>
    /// Notify player about confirmed game was reverted
    /// </summary>
    /// <param name="player"></param>
    /// <param name="game"></param>
    /// <param name="title"></param>
    /// <param name="text"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendRevertGameNotificationAsync(PlayerModel player, GameModel game,
                                                      string title, string text, CancellationToken cancellationToken)
    {
        List<FcmToken> tokens = await playerRepository.GetFcmTokensAsync(player, cancellationToken);
        await FanOutAsync(tokens, title, text, PushType.GameReverted, cancellationToken);
    }

    /// <summary>
    /// Notify player about he has passed qualification
    /// </summary>
    /// <param name="player"></param>
    /// <param name="title"></param>
    /// <param name="text"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendQualificationPassedNotificationAsync(PlayerModel player,
                                                               string title, string text, CancellationToken cancellationToken)
    {
        List<FcmToken> tokens = await playerRepository.GetFcmTokensAsync(player, cancellationToken);
        await FanOutAsync(tokens, title, text, PushType.QualificationPassed, cancellationToken);
    }

    /// <summary>
    /// Notify player about confirm request
    /// </summary>
    /// <param name="player"></param>
    /// <param name="game"></param>
    /// <param name="title"></param>
    /// <param name="text"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendConfirmReminderAsync(PlayerModel player, GameModel game,
                                               string title, string text, CancellationToken cancellationToken)
    {
        List<FcmToken> tokens = await playerRepository.GetFcmTokensAsync(player, cancellationToken);
        await FanOutAsync(tokens, title, text, PushType.ConfirmReminder, cancellationToken);
    }

    /// <summary>
    /// Notify player about his account may be inactivated
    /// </summary>
    /// <param name="player"></param>
    /// <param name="title"></param>
    /// <param name="text"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendInactiveNotificationAsync(PlayerModel player,
                                                    string title, string text, CancellationToken cancellationToken = default)
    {
        List<FcmToken> tokens = await playerRepository.GetFcmTokensAsync(player, cancellationToken);
        await FanOutAsync(tokens, title, text, PushType.Inactive, cancellationToken);
    }

    /// <summary>
    /// Notify recipient about new private message. When recipient has FCM tokens.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="title">Notification title or null to use default title message</param>
    /// <param name="text">Notification text or null to use default text message</param>
    /// <param name="cancellationToken"></param>
    public async Task SendNewMessageNotificationAsync(PrivateMessagesModel message, string? title = null,
                                                      string? text = null, CancellationToken cancellationToken = default)
    {
        // Returns before formatting, so a recipient with no devices costs no translation lookup or
        // string formatting.
        List<FcmToken> tokens = await playerRepository.GetFcmTokensAsync(message.Recipient, cancellationToken);
        if (tokens.Count == 0)
        {
            return;
        }

        // Default wording uses the recipient's language, not the sender's.
        TranslationBase translation = message.Recipient.GetTranslation();
        // The translated title must hold one placeholder for the sender's display name.
        title ??= string.Format(translation.Push_NewMessageNotification_Title, message.Sender.GetDisplayName());
        // Without a caller text the body is the message content in double quotes.
        text ??= $"\"{message.Content}\"";

        await FanOutAsync(tokens, title, text, PushType.NewMessage, cancellationToken);
    }

    /// <summary>
    /// Notify player that their match has been called.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="matchId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="tableNumber"></param>
    /// <param name="opponentName"></param>
    /// <param name="opponentPlaysWeakHand"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendMatchCallNotificationAsync(int playerId, int tournamentId, int matchId,
                                                     string tournamentName, int tableNumber, string opponentName,
                                                     bool opponentPlaysWeakHand, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        // An unknown player ID is silently ignored.
        if (player is null)
        {
            return;
        }

        TranslationBase translation = player.GetTranslation();
        // The template takes {0} table number and {1} opponent name; the weak-hand line takes the
        // name as {0}.
        string text = string.Format(translation.Push_TournamentMatchCall_Body, tableNumber, opponentName);
        if (opponentPlaysWeakHand)
        {
            text += "\n" + string.Format(translation.Push_TournamentMatchCall_OpponentWeakHand, opponentName);
        }

        // Match ID and table go in the data so the client can open the match without parsing the
        // body text.
        Dictionary<string, string> extra = new()
        {
            { MATCH_ID, matchId.ToString() },
            { TABLE, tableNumber.ToString() },
        };

        // The tournament name is the title; SendToTokensAsync adds "aldeno.tournament_id" to the
        // data.
        await SendToTokensAsync(tokens, tournamentName, text, PushType.TournamentMatchCall, tournamentId, cancellationToken, extra);
    }

    /// <summary>
    /// Notify player that their match has started.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendMatchStartedNotificationAsync(int playerId, int tournamentId,
                                                        string tournamentName, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        string text = player.GetTranslation().Push_TournamentMatchStarted_Body;
        await SendToTokensAsync(tokens, tournamentName, text, PushType.TournamentMatchStarted, tournamentId, cancellationToken);
    }

    /// <summary>
    /// Notify player that their match has completed (result has been set).
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="score"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendMatchCompletedNotificationAsync(int playerId, int tournamentId,
                                                          string tournamentName, string score, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        // The score is put in as preformatted text; this method does not parse it.
        string text = string.Format(player.GetTranslation().Push_TournamentMatchCompleted_Body, score);
        await SendToTokensAsync(tokens, tournamentName, text, PushType.TournamentMatchCompleted, tournamentId, cancellationToken);
    }

    /// <summary>
    /// Notify tournament organizer that a match has been skipped due to no-show.
    /// </summary>
    /// <param name="organizerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="matchDescription"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendNoShowAlertAsync(int organizerId, int tournamentId,
                                           string tournamentName, string matchDescription, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(organizerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        string text = string.Format(player.GetTranslation().Push_TournamentNoShow_Body, matchDescription);
        await SendToTokensAsync(tokens, tournamentName, text, PushType.TournamentNoShow, tournamentId, cancellationToken);
    }

    /// <summary>
    /// Notify player that tournament has finished and their result was recorded in rating.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="place"></param>
    /// <param name="ratingDelta"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendTournamentFinishedNotificationAsync(int playerId, int tournamentId,
                                                              string tournamentName, int place, int ratingDelta,
                                                              CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        TranslationBase translation = player.GetTranslation();
        // Positive deltas get an explicit plus sign: 12 becomes "+12", -5 stays "-5", 0 stays "0".
        string delta = ratingDelta > 0 ? $"+{ratingDelta}" : ratingDelta.ToString();
        // The template takes {0} place and {1} signed delta.
        string text = string.Format(translation.Push_TournamentFinished_Body, place, delta);

        await SendToTokensAsync(tokens, tournamentName, text, PushType.TournamentFinished, tournamentId, cancellationToken);
    }

    /// <summary>
    /// Notify player that their tournament registration has been reset.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendParticipationResetNotificationAsync(int playerId, int tournamentId,
                                                              string tournamentName, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        string text = player.GetTranslation().Push_TournamentParticipationReset_Body;
        await SendToTokensAsync(tokens, tournamentName, text, PushType.TournamentParticipationReset, tournamentId, cancellationToken);
    }

    /// <summary>
    /// Notify player that the tournament they were participating in has been cancelled.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendTournamentCancelledNotificationAsync(int playerId, int tournamentId,
                                                               string tournamentName, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        string text = player.GetTranslation().Push_TournamentCancelled_Body;
        await SendToTokensAsync(tokens, tournamentName, text, PushType.TournamentCancelled, tournamentId, cancellationToken);
    }

    /// <summary>
    /// Notify player that they have been invited to a tournament.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendTournamentInvitedNotificationAsync(int playerId, int tournamentId,
                                                              string tournamentName, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        TranslationBase translation = player.GetTranslation();
        // Here the translated title is used and the tournament name goes into the body, unlike the
        // match pushes, which use the name as title.
        string text = string.Format(translation.Push_TournamentInvited_Body, tournamentName);
        await SendToTokensAsync(tokens, translation.Push_TournamentInvited_Title, text, PushType.TournamentInvited, tournamentId, cancellationToken);
    }

    /// <summary>
    /// Notify the player that they have been registered for a tournament.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendTournamentRegisteredNotificationAsync(int playerId, int tournamentId,
                                                                string tournamentName, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        TranslationBase translation = player.GetTranslation();
        string text = string.Format(translation.Push_TournamentRegistered_Body, tournamentName);
        await SendToTokensAsync(tokens, translation.Push_TournamentRegistered_Title, text,
                                PushType.TournamentRegistered, tournamentId, cancellationToken);
    }

    /// <summary>
    /// Notify the newly assigned co-organizer about their role.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="canFinish"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendCoOrganizerAssignedNotificationAsync(int playerId, int tournamentId, string tournamentName,
                                                               bool canFinish, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        TranslationBase translation = player.GetTranslation();
        // The canFinish flag picks one of two body templates; both take the tournament name as
        // {0}.
        string template = canFinish ? translation.Push_TournamentCoOrganizerAssigned_CanFinish_Body
            : translation.Push_TournamentCoOrganizerAssigned_Body;
        string text = string.Format(template, tournamentName);
        await SendToTokensAsync(tokens, translation.Push_TournamentCoOrganizerAssigned_Title, text, PushType.TournamentCoOrganizerAssigned, tournamentId, cancellationToken);
    }

    /// <summary>
    /// Notify a user that their co-organizer role was removed.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendCoOrganizerRemovedNotificationAsync(int playerId, int tournamentId, string tournamentName, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        TranslationBase translation = player.GetTranslation();
        string text = string.Format(translation.Push_TournamentCoOrganizerRemoved_Body, tournamentName);
        await SendToTokensAsync(tokens, translation.Push_TournamentCoOrganizerRemoved_Title, text, PushType.TournamentCoOrganizerRemoved, tournamentId, cancellationToken);
    }

    /// <summary>
    /// Notify a co-organizer that their right on a tournament was changed.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="canFinish"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendCoOrganizerRightChangedNotificationAsync(int playerId, int tournamentId, string tournamentName, bool canFinish,
                                                                   CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        TranslationBase translation = player.GetTranslation();
        string template = canFinish ? translation.Push_TournamentCoOrganizerRightChanged_CanFinish_Body : translation.Push_TournamentCoOrganizerRightChanged_NoFinish_Body;
        string text = string.Format(template, tournamentName);
        await SendToTokensAsync(tokens, translation.Push_TournamentCoOrganizerRightChanged_Title, text, PushType.TournamentCoOrganizerRightChanged, tournamentId, cancellationToken);
    }

    /// <summary>
    /// Notify the user that their RTTF profile has been linked to their account by another player.
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="linkedByPlayerId"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendRttfProfileLinkedNotificationAsync(int playerId, int linkedByPlayerId, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(playerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        // If the linking player is not found the name argument is null, and string.Format puts an
        // empty string in its place.
        PlayerModel? linkedBy = await playerRepository.GetPlayerAsync(linkedByPlayerId, false, false, false, cancellationToken);
        TranslationBase translation = player.GetTranslation();
        // A null RttfUsername is formatted as empty too.
        string text = string.Format(translation.Push_RttfProfileLinked_Body, player.RttfUsername, linkedBy?.GetDisplayName());

        // This is sent through FanOutAsync directly, so no tournament ID is added to the data.
        await FanOutAsync(tokens, translation.Push_RttfProfileLinked_Title, text, PushType.RttfProfileLinked, cancellationToken);
    }

    /// <summary>
    /// Notify the supervising tournament organizer that a table has just become free.
    /// </summary>
    /// <param name="organizerId"></param>
    /// <param name="tournamentId"></param>
    /// <param name="tournamentName"></param>
    /// <param name="tableNumber"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendTableFreeAlertAsync(int organizerId, int tournamentId,
                                              string tournamentName, int tableNumber, CancellationToken cancellationToken = default)
    {
        (PlayerModel? player, List<FcmToken> tokens) = await GetTargetAsync(organizerId, cancellationToken);
        if (player is null)
        {
            return;
        }

        string text = string.Format(player.GetTranslation().Push_TournamentTableFree_Body, tableNumber);

        // Only the table number is added; SendToTokensAsync supplies the tournament ID.
        Dictionary<string, string> extra = new()
        {
            { TABLE, tableNumber.ToString() },
        };

        await SendToTokensAsync(tokens, tournamentName, text, PushType.TournamentTableFree, tournamentId, cancellationToken, extra);
    }

    /// <summary>
    /// Fan out a silent (data-only) push to each recipient so their clients can reload tournament state.
    /// </summary>
    /// <param name="playerIds"></param>
    /// <param name="tournamentId"></param>
    /// <param name="change"></param>
    /// <param name="version"></param>
    /// <param name="cancellationToken"></param>
    public async Task SendTournamentDataChangedAsync(IEnumerable<int> playerIds, int tournamentId,
                                                     TournamentChange change, long version,
                                                     CancellationToken cancellationToken = default)
    {
        // Build data payload once — it's identical for all recipients
        Dictionary<string, string> extra = new()
        {
            { TOURNAMENT_ID, tournamentId.ToString() },
            { CHANGE, change.ToString() },
            { VERSION, version.ToString() },
        };

        // Collect all tokens for all players; one send per device
        List<FcmToken> tokens = [];
        // Distinct stops a player listed twice from getting duplicate pushes; it does not remove a
        // device token shared by two players.
        foreach (int playerId in playerIds.Distinct())
        {
            (PlayerModel? player, List<FcmToken> playerTokens) = await GetTargetAsync(playerId, cancellationToken);
            if (player is null)
            {
                // Unknown players are skipped without stopping the rest.
                continue;
            }

            tokens.AddRange(playerTokens);
        }

        // No send is made when no recipient has a device.
        if (tokens.Count == 0)
        {
            return;
        }

        // Same 10-send limit as FanOutAsync, kept here because the silent path does not go through
        // it.
        ParallelOptions opts = new() { MaxDegreeOfParallelism = MaxSendConcurrency };

        await Parallel.ForEachAsync(
            tokens,
            opts,
            async (token, _) =>
            {
                // The one shared extra dictionary is only read by BuildData, which copies it, so
                // sharing it across parallel sends is fine. Clients can compare "aldeno.version" to
                // drop stale or out-of-order updates.
                await SendDataOnlyAsync(token.Token, PushType.TournamentDataChanged, extra, cancellationToken);
            });
    }

    /// <summary>
    /// Load PlayerModel and its FCM tokens together
    /// </summary>
    /// <param name="playerId"></param>
    /// <param name="cancellationToken"></param>
    private async Task<(PlayerModel? player, List<FcmToken> tokens)> GetTargetAsync(int playerId, CancellationToken cancellationToken)
    {
        // The three false flags are passed the same way everywhere in this class; their meaning is
        // defined by the repository.
        PlayerModel? player = await playerRepository.GetPlayerAsync(playerId, false, false, false, cancellationToken);
        if (player is null)
        {
            // An unknown player yields an empty token list, so callers need only the null check.
            return (null, []);
        }

        // Tokens are fetched only after the player is found, which saves a query for unknown IDs.
        List<FcmToken> tokens = await playerRepository.GetFcmTokensAsync(player, cancellationToken);
        return (player, tokens);
    }

    /// <summary>
    /// Dispatch notification to every given FCM token, injecting tournament-specific keys into the data payload.
    /// </summary>
    /// <param name="tokens"></param>
    /// <param name="title"></param>
    /// <param name="text"></param>
    /// <param name="pushType"></param>
    /// <param name="tournamentId"></param>
    /// <param name="cancellationToken"></param>
    /// <param name="extra"></param>
    private Task SendToTokensAsync(List<FcmToken> tokens, string title, string text,
                                   PushType pushType, int tournamentId, CancellationToken cancellationToken,
                                   IReadOnlyDictionary<string, string>? extra = null)
    {
        // The tournament ID goes in first, so an extra "aldeno.tournament_id" from the caller would
        // overwrite it.
        Dictionary<string, string> extraData = new() { { TOURNAMENT_ID, tournamentId.ToString() } };

        if (extra is not null)
        {
            foreach (KeyValuePair<string, string> kvp in extra)
            {
                extraData[kvp.Key] = kvp.Value;
            }
        }

        return FanOutAsync(tokens, title, text, pushType, cancellationToken, extraData);
    }

    #endregion Methods

    #region Dependency injections

    /// <summary>
    /// Logger
    /// </summary>
    private ILogger<FcmNotificationService> logger;

    /// <summary>
    /// Player repository
    /// </summary>
    private IPlayerRepository playerRepository;

    #endregion Dependency injections

    #region FCM data-payload keys

    /// <summary>
    /// Clients read these keys by name; renaming any of them breaks the apps already installed on
    /// phones.
    /// </summary>
    private const string MESSAGE_TYPE = "aldeno.type";
    private const string CATEGORY = "aldeno.category";
    private const string TOURNAMENT_ID = "aldeno.tournament_id";
    private const string MATCH_ID = "aldeno.match_id";
    private const string TABLE = "aldeno.table";
    private const string CHANGE = "aldeno.change";
    private const string VERSION = "aldeno.version";
    private const string TITLE = "aldeno.title";
    private const string BODY = "aldeno.body";

    #endregion

    #region Constants

    /// <summary>
    /// Sends for each fan-out call are capped at this number; separate calls running side by side
    /// are not limited together.
    /// </summary>
    private const int MaxSendConcurrency = 10;

    #endregion
}
