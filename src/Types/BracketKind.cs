/*
 * Byte-backed bracket kinds with fixed values. Upper is 0 and the default.
 */
namespace ALDENO.Types;

public enum BracketKind : byte
{
    Upper = 0,
    Lower = 1,
    ThirdPlace = 2,
    Final = 3
}
