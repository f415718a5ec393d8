/*
 * Byte-backed ladder enums numbered from zero by declaration position, so Pending, Total,
 * Participant, NotPlayed and Rating are the defaults.
 */
namespace ALDENO.Types;

public enum LadderGameStatus : byte
{
	Pending,
	Confirmed,
	Rejected,
	AutoConfirmed,
	Expired,
}

public enum LadderRegMode : byte
{
	Total,
	Each,
}

public enum LadderRegistrationStatus : byte
{
	Participant,
	WaitingPair,
}

public enum LadderRejectReason : byte
{
	NotPlayed,
	WrongScore,
	Duplicate,
}

public enum LadderSeatingMode : byte
{
	Rating,
	Random,
	Free,
}
