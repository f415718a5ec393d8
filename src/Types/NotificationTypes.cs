/*
 * Notification enums; NotificationChannel has one member, Email, so its default is Email.
 */
namespace ALDENO.Types;

public enum NotificationChannel
{
	Email,
}

public enum NotificationTopic
{
	Account,
	GameConfirmation,
	GameResults,
	TournamentInvitations,
	TournamentParticipation,
	TournamentProgress,
	TournamentOrganizing,
	Messages,
}
