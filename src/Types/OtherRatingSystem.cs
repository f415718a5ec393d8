/*
 * Named rating systems plus Other; Ittf is zero and thus the default value.
 */
namespace ALDENO.Types;

public enum OtherRatingSystem
{
	Ittf,
	Fntr,
	Ttw,
	Other,
}
