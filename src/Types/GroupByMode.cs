/*
 * Byte-backed grouping modes, by Size or by Count. Size is 0 and the default.
 */
namespace ALDENO.Types;

public enum GroupByMode : byte
{
    Size = 0,
    Count = 1
}
