/*
 * Venue claim filter and resolve outcomes; All and Ok are zero, the defaults.
 */
namespace ALDENO.Venues;

public enum VenueClaimOriginFilter
{
	All,
	Users,
	Import,
	Dispute,
}

public enum VenueClaimResolveOutcome
{
	Ok,
	NotFound,
	AlreadyResolved,
	InvalidReason,
	OwnerDecisionRequired,
	AccessDenied,
}
