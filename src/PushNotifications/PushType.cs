namespace ALDENO.PushNotifications;

/// <summary>
/// Push kinds with explicit numbers, whose declaration order differs from value order:
/// TournamentFinished = 24 follows TournamentTableFree = 29. A member added without a number takes
/// the previous value plus one, so one placed after TournamentFinished would get 25, duplicating
/// TournamentParticipationReset.
/// </summary>
public enum PushType
{
	Unknown = 0,
	Information = 1,
	NewGame = 2,
	GameConfirmed = 3,
	GameDiscarded = 4,
	GameReverted = 5,
	QualificationPassed = 6,
	ConfirmReminder = 7,
	Inactive = 8,
	NewMessage = 9,

	TournamentMatchCall = 20,
	TournamentMatchStarted = 21,
	TournamentMatchCompleted = 22,

	TournamentNoShow = 23,

	TournamentInvited = 27,

	TournamentRegistered = 28,

	TournamentTableFree = 29,

	TournamentFinished = 24,

	TournamentParticipationReset = 25,

	TournamentCancelled = 26,

	TournamentDataChanged = 30,

	TournamentCoOrganizerAssigned = 31,

	TournamentCoOrganizerRemoved = 32,

	TournamentCoOrganizerRightChanged = 33,

	RttfProfileLinked = 34
}
