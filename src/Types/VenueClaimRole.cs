/*
 * Byte-backed claim roles with fixed values. Owner is 0 and the default.
 */
namespace ALDENO.Types;

public enum VenueClaimRole : byte
{
    Owner = 0,
    Representative = 1
}
