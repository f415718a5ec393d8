/*
 * The hand a participant enters with. Main is 0 and the default.
 */
namespace ALDENO.Types;

public enum HandType
{
    Main = 0,
    Weak = 1
}
