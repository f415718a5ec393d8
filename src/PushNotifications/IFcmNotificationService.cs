namespace ALDENO.PushNotifications;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ALDENO.DataProviders.Models;

/// <summary>
/// Push notification sender with two general methods and many event-specific ones. The general
/// methods take a raw target token: one sends a title and text, the other only a PushType and extra
/// data, and both return a string. The other methods address a player, player id, organizer id or
/// message, and carry the fields of one event, such as a game, match call, tournament result or
/// co-organizer change.
/// </summary>
public interface IFcmNotificationService
{
	/// <summary>
	/// Optional parameters default to PushType.Information and FcmPlatform.Unknown;
	/// cancellationToken comes before extraData, so a caller passing extraData positionally must
	/// also pass a token, or write extraData: value.
	/// </summary>
	Task<string> SendNotificationAsync(
		string targetToken,
		string title,
		string text,
		PushType pushType = PushType.Information,
		FcmPlatform platform = FcmPlatform.Unknown,
		CancellationToken cancellationToken = default,
		IReadOnlyDictionary<string, string> extraData = null);

	/// <summary>
	/// Data-only variant with no title or text; pushType has no default here, so every call names
	/// one.
	/// </summary>
	Task<string> SendDataOnlyAsync(
		string targetToken,
		PushType pushType,
		IReadOnlyDictionary<string, string> extraData = null,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Sends a new-game request push notification to a player.
	/// </summary>
	Task SendNewGameNotificationAsync(
		PlayerModel player,
		GameModel game,
		string title,
		string text,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Sends a game-confirmed push notification to a player.
	/// </summary>
	Task SendConfirmedGameNotificationAsync(
		PlayerModel player,
		GameModel game,
		string title,
		string text,
		CancellationToken cancellationToken);

	/// <summary>
	/// Sends a game-discarded push notification to a player.
	/// </summary>
	Task SendDiscardedGameNotificationAsync(
		PlayerModel player,
		GameModel game,
		string title,
		string text,
		CancellationToken cancellationToken);

	/// <summary>
	/// Sends a game-reverted push notification to a player.
	/// </summary>
	Task SendRevertGameNotificationAsync(
		PlayerModel player,
		GameModel game,
		string title,
		string text,
		CancellationToken cancellationToken);

	/// <summary>
	/// Sends a qualification-passed push notification to a player.
	/// </summary>
	Task SendQualificationPassedNotificationAsync(
		PlayerModel player,
		string title,
		string text,
		CancellationToken cancellationToken);

	/// <summary>
	/// Like the confirmed, discarded, reverted and qualification methods, this one requires a
	/// CancellationToken; SendNewGameNotificationAsync is the only method taking a PlayerModel and
	/// a GameModel that lets it be omitted.
	/// </summary>
	Task SendConfirmReminderAsync(
		PlayerModel player,
		GameModel game,
		string title,
		string text,
		CancellationToken cancellationToken);

	Task SendInactiveNotificationAsync(
		PlayerModel player,
		string title,
		string text,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// title and text default to null, so a call can pass only the message.
	/// </summary>
	Task SendNewMessageNotificationAsync(
		PrivateMessagesModel message,
		string title = null,
		string text = null,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// From here on recipients are plain int ids rather than PlayerModel objects; tableNumber is an
	/// int, while INotificationService.NotifyMatchCalledAsync passes a byte.
	/// </summary>
	Task SendMatchCallNotificationAsync(
		int playerId,
		int tournamentId,
		int matchId,
		string tournamentName,
		int tableNumber,
		string opponentName,
		bool opponentPlaysWeakHand,
		CancellationToken cancellationToken = default);

	Task SendMatchStartedNotificationAsync(
		int playerId,
		int tournamentId,
		string tournamentName,
		CancellationToken cancellationToken = default);

	Task SendMatchCompletedNotificationAsync(
		int playerId,
		int tournamentId,
		string tournamentName,
		string score,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Addressed to an organizerId rather than a player, as SendTableFreeAlertAsync is;
	/// matchDescription arrives as a ready string.
	/// </summary>
	Task SendNoShowAlertAsync(
		int organizerId,
		int tournamentId,
		string tournamentName,
		string matchDescription,
		CancellationToken cancellationToken = default);

	Task SendTournamentFinishedNotificationAsync(
		int playerId,
		int tournamentId,
		string tournamentName,
		int place,
		int ratingDelta,
		CancellationToken cancellationToken = default);

	Task SendParticipationResetNotificationAsync(
		int playerId,
		int tournamentId,
		string tournamentName,
		CancellationToken cancellationToken = default);

	Task SendTournamentCancelledNotificationAsync(
		int playerId,
		int tournamentId,
		string tournamentName,
		CancellationToken cancellationToken = default);

	Task SendTournamentInvitedNotificationAsync(
		int playerId,
		int tournamentId,
		string tournamentName,
		CancellationToken cancellationToken = default);

	Task SendTournamentRegisteredNotificationAsync(
		int playerId,
		int tournamentId,
		string tournamentName,
		CancellationToken cancellationToken = default);

	Task SendTableFreeAlertAsync(
		int organizerId,
		int tournamentId,
		string tournamentName,
		int tableNumber,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// canFinish appears here and on SendCoOrganizerRightChangedNotificationAsync; the removal
	/// method takes no such flag.
	/// </summary>
	Task SendCoOrganizerAssignedNotificationAsync(
		int playerId,
		int tournamentId,
		string tournamentName,
		bool canFinish,
		CancellationToken cancellationToken = default);

	Task SendCoOrganizerRemovedNotificationAsync(
		int playerId,
		int tournamentId,
		string tournamentName,
		CancellationToken cancellationToken = default);

	Task SendCoOrganizerRightChangedNotificationAsync(
		int playerId,
		int tournamentId,
		string tournamentName,
		bool canFinish,
		CancellationToken cancellationToken = default);

	Task SendRttfProfileLinkedNotificationAsync(
		int playerId,
		int linkedByPlayerId,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// The only method here with many recipients: an IEnumerable&lt;int&gt; shares one tournament
	/// id, TournamentChange and long version. ITournamentLiveBroadcaster.BroadcastAsync takes the
	/// same change and version without recipients.
	/// </summary>
	Task SendTournamentDataChangedAsync(
		System.Collections.Generic.IEnumerable<int> playerIds,
		int tournamentId,
		TournamentChange change,
		long version,
		CancellationToken cancellationToken = default);
}
