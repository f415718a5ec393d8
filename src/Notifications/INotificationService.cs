/*
 * Notification entry points for private messages, inactive hands, tournament invitations and
 * registrations, match calls and linked rating profiles; each returns a Task and takes a
 * CancellationToken last.
 */
namespace ALDENO.Notifications;

using System.Threading;
using System.Threading.Tasks;
using ALDENO.DataProviders.Models;

public interface INotificationService
{
	Task NotifySendMessage(
		PrivateMessagesModel message,
		CancellationToken cancellationToken);

	Task NotifyInactivePlayerAsync(
		HandModel hand,
		bool isWarning,
		CancellationToken cancellationToken);

	Task NotifyTournamentInvitedAsync(
		int tournamentId,
		int participantId,
		int playerId,
		CancellationToken cancellationToken);

	Task NotifyTournamentRegisteredAsync(
		int tournamentId,
		int participantId,
		int playerId,
		CancellationToken cancellationToken);

	/// <summary>
	/// tableNumber is a byte here, so it holds 0 to 255; the push service's match-call method takes
	/// an int, which a byte widens to implicitly.
	/// </summary>
	Task NotifyMatchCalledAsync(
		int tournamentId,
		int matchId,
		int playerId,
		byte tableNumber,
		string opponentName,
		bool opponentPlaysWeakHand,
		CancellationToken cancellationToken);

	Task NotifyRttfProfileLinkedAsync(
		int playerId,
		int linkedByPlayerId,
		CancellationToken cancellationToken);
}
