/*
 * Byte-backed final-stage formats. Bracket is 0 and the default value.
 */
namespace ALDENO.Types;

public enum FinalKind : byte
{
    Bracket = 0,
    RoundRobin = 1,
    Chained = 2
}
