/*
 * Venue role, history and permission enums; all but the last are byte-backed and zero-based by
 * position.
 */
namespace ALDENO.Types;

public enum VenueGlobalRole : byte
{
	Admin,
	VenueModerator,
}

public enum VenueHistoryDecisionPath : byte
{
	Direct,
	Venue,
	Moderation,
	ModeratorOverride,
}

public enum VenueHistoryKind : byte
{
	Create,
	Edit,
	ChatLink,
	ChatUnlink,
	OwnerChanged,
	RepresentativeAdded,
	RepresentativeRemoved,
	RepresentativePermissionsChanged,
}

public enum VenueHistoryRelation : byte
{
	User,
	Representative,
	Owner,
}

public enum VenueHistoryStatus : byte
{
	Pending,
	Applied,
	Rejected,
	Withdrawn,
}

/// <summary>
/// Members are bit values combined with OR; a new permission needs the next power of two, here 2.
/// </summary>
[Flags]
public enum VenueRepresentativePermissions
{
	None = 0,
	WalletTopUp = 1,
}
