/*
 * Byte-backed placement modes with fixed values. None is 0 and the default.
 */
namespace ALDENO.Types;

public enum PlacementMode : byte
{
    None = 0,
    Third = 1,
    All = 2,
    AllConnected = 3
}
