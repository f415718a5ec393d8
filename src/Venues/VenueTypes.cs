using System.Collections.Generic;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Venues;

/// <summary>
/// A third-party map-provider source the user chose at Add Venue step 2.
/// </summary>
public record VenueSource(
    MapProvider Provider,
    string PlaceId,
    string Url);

/// <summary>
/// Outcome of a venue claim. <see cref="Error"/>
/// is <see cref="VenueServiceError.None"/> on the success path.
/// </summary>
/// <param name="PreviousOwnerId">
/// Set when <see cref="OwnershipTransferred"/> is true — the user id of the
/// former owner. Null otherwise.
/// </param>
/// <param name="RemovedRepresentativeIds">
/// Representative ids that were removed by this claim.
/// </param>
public record VenueClaimResult(
    VenueServiceError Error,
    VenueClaimModel? Claim,
    bool AlreadyExisted = false,
    int? PreviousOwnerId = null,
    bool OwnershipTransferred = false,
    IReadOnlyList<int>? RemovedRepresentativeIds = null)
{
    /// <summary>
    /// Success depends only on Error, not on Claim being non-null, so callers read Claim after
    /// checking Ok.
    /// </summary>
    public bool Ok => Error == VenueServiceError.None;
}

/// <summary>
/// Outcome of a representative request, shaped like VenueClaimResult but without ownership-transfer
/// details.
/// </summary>
public record VenueRepresentativeResult(
    VenueServiceError Error,
    VenueRepresentativeModel? Representative)
{
    /// <summary>
    /// Same success rule as VenueClaimResult: Ok only when Error is VenueServiceError.None.
    /// </summary>
    public bool Ok => Error == VenueServiceError.None;
}

/// <param name="Approve">true = Approve. false = Reject.</param>
/// <param name="ReasonCode">Reason constant the admin selected; may be null.</param>
/// <param name="UserMessage">Optional message shown to the requester.</param>
/// <param name="InternalNote">Optional admin-only note.</param>
public record ResolveClaimInput(
    bool Approve,
    string? ReasonCode,
    string? UserMessage,
    string? InternalNote);

/// <summary>Per-venue row of the dashboard. <paramref name="IsOwner"/> = false means a representative.</summary>
public record ManagedVenue(
    VenueModel Venue,
    bool IsOwner,
    int PendingBookings,
    int PendingRepresentativeClaims);

/// <summary>Aggregate pending counts for the profile-menu badge / nav dot.</summary>
public readonly record struct ManagedVenueRequestCounts(int Bookings, int RepresentativeClaims)
{
    /// <summary>
    /// Sums both counts into one badge total; two non-negative ints can overflow only past
    /// int.MaxValue. Example: 3 bookings and 2 representative claims give 5.
    /// </summary>
    public int Total => Bookings + RepresentativeClaims;
}
