using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// A successful guest link or unlink: the participant as it now stands,
/// the guest label it was filed under (empty when it went back to its
/// profile), how it was linked, and the request approved along the way,
/// if any.
/// </summary>
public sealed record GuestLinkResult(
    TournamentParticipantModel Participant,
    string GuestName,
    GuestLinkMode Mode,
    int? ApprovedRequestId);
