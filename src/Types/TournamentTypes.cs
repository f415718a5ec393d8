/*
 * Byte-backed tournament enums; Open, Standard and Personal are zero and so the defaults.
 */
namespace ALDENO.Types;

public enum TournamentAccess : byte
{
	Open,
	Invite,
}

public enum TournamentTemplateKind : byte
{
	Standard,
	Ladder,
}

public enum TournamentTemplateScope : byte
{
	Personal,
	Club,
}
