/*
 * Byte-backed booking states with fixed values from 0 to 3. Requested is the default.
 */
namespace ALDENO.Types;

public enum BookingStatus : byte
{
    Requested = 0,
    Confirmed = 1,
    Cancelled = 2,
    Completed = 3
}
