/*
 * Byte-backed booking modes with fixed values. Pool is 0 and the default.
 */
namespace ALDENO.Types;

public enum BookingMode : byte
{
    Pool = 0,
    Tables = 1
}
