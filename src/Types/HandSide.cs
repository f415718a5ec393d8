/*
 * Right is 0, so default(HandSide) is Right. Both values are fixed.
 */
namespace ALDENO.Types;

public enum HandSide
{
    Right = 0,
    Left = 1
}
