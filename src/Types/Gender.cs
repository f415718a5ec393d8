/*
 * Two gender values; Male is zero and therefore the default when unset.
 */
namespace ALDENO.Types;

public enum Gender
{
	Male,
	Female,
}
