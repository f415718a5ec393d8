/*
 * Byte-backed guest-link enums numbered from zero by position; inserting a member renumbers later
 * ones.
 */
namespace ALDENO.Types;

public enum GuestLinkAppendReason : byte
{
	HasGames,
	ImportedRating,
}

public enum GuestLinkMode : byte
{
	Replace,
	Transfer,
	Append,
}

public enum GuestLinkRequestStatus : byte
{
	Pending,
	Approved,
	Rejected,
	Withdrawn,
	Superseded,
	Expired,
}

public enum GuestLinkVia : byte
{
	Organizer,
	Request,
}
