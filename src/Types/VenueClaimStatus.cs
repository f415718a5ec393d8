/*
 * Claim states with fixed byte values. None, which is 0, is the default.
 */
namespace ALDENO.Types;

public enum VenueClaimStatus : byte
{
    None = 0,
    Pending = 1,
    Approved = 2,
    Rejected = 3
}
