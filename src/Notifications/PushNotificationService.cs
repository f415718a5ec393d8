/*
 * Turns notification events into push messages by handing them to the FCM notification service.
 * Inactivity alerts take their title and body from the translation returned for the hand's player,
 * and the hand type decides whether the weak-hand text is used. Tournament and match events first
 * load the tournament from the repository to get its name, and send nothing when it is not found.
 * Message and profile-link events are passed on without any lookup.
 */
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.PushNotifications;
using ALDENO.Types;

namespace ALDENO.Notifications;

public class PushNotificationService : INotificationService
{
    /// <summary>
    /// Sends the actual push messages; each public method makes at most one call to it.
    /// </summary>
    private readonly IFcmNotificationService fcmNotificationService;
    /// <summary>
    /// Read only to get a tournament's name for tournament and match notifications.
    /// </summary>
    private readonly ITournamentRepository tournamentRepository;

    public PushNotificationService(IFcmNotificationService _fcmNotificationService, ITournamentRepository _tournamentRepository)
    {
        fcmNotificationService = _fcmNotificationService;
        tournamentRepository = _tournamentRepository;
    }

    /// <summary>
    /// A warning keeps one title for both hand types and picks the weak-hand body for weak hands.
    /// The final notice does the reverse: it picks the weak-hand title and keeps one body. Any hand
    /// type other than Main gets the weak-hand text.
    /// </summary>
    public async Task NotifyInactivePlayerAsync(HandModel hand, bool isWarning, CancellationToken cancellationToken)
    {
        var translation = hand.Player.GetTranslation();

        if (isWarning)
        {
            await this.fcmNotificationService.SendInactiveNotificationAsync(
                hand.Player,
                translation.Push_InactiveWarning_Title,
                hand.HandType == HandType.Main ? translation.Push_InactiveWarning_Body : translation.Push_InactiveWarning_Body_WeakHand,
                cancellationToken);
        }
        else
        {
            await this.fcmNotificationService.SendInactiveNotificationAsync(
                hand.Player,
                hand.HandType == HandType.Main ? translation.Push_InactiveNotification_Title : translation.Push_InactiveNotification_Title_WeakHand,
                translation.Push_InactiveNotification_Body,
                cancellationToken);
        }
    }

    public async Task NotifySendMessage(PrivateMessagesModel message, CancellationToken cancellationToken)
    {
        // Both optional arguments are passed as null, so only the message model goes on to the
        // sender.
        await fcmNotificationService.SendNewMessageNotificationAsync(message, null, null, cancellationToken);
    }

    public async Task NotifyTournamentInvitedAsync(int tournamentId, int participantId, int playerId, CancellationToken cancellationToken)
    {
        // Uses the same lookup arguments as the other tournament notifications, since only the
        // tournament's Name is read from the result.
        var tournament = await tournamentRepository.GetTournamentAsync(tournamentId, false, false, false, null, cancellationToken);
        // A missing tournament ends the call quietly: no push is sent and no error is raised.
        if (tournament is null) return;
        await fcmNotificationService.SendTournamentInvitedNotificationAsync(playerId, tournamentId, tournament.Name, cancellationToken);
    }

    public async Task NotifyTournamentRegisteredAsync(int tournamentId, int participantId, int playerId, CancellationToken cancellationToken)
    {
        var tournament = await tournamentRepository.GetTournamentAsync(tournamentId, false, false, false, null, cancellationToken);
        if (tournament is null) return;
        await fcmNotificationService.SendTournamentRegisteredNotificationAsync(playerId, tournamentId, tournament.Name, cancellationToken);
    }

    public async Task NotifyMatchCalledAsync(int tournamentId, int matchId, int playerId, byte tableNumber, string opponentName, bool opponentPlaysWeakHand, CancellationToken cancellationToken)
    {
        // After the name lookup, the table number and opponent details go to the sender unchanged.
        var tournament = await tournamentRepository.GetTournamentAsync(tournamentId, false, false, false, null, cancellationToken);
        if (tournament is null) return;
        await fcmNotificationService.SendMatchCallNotificationAsync(playerId, tournamentId, matchId, tournament.Name, tableNumber, opponentName, opponentPlaysWeakHand, cancellationToken);
    }

    public async Task NotifyRttfProfileLinkedAsync(int playerId, int linkedByPlayerId, CancellationToken cancellationToken)
    {
        // Needs no lookup; both player ids are passed on as given.
        await fcmNotificationService.SendRttfProfileLinkedNotificationAsync(playerId, linkedByPlayerId, cancellationToken);
    }
}
