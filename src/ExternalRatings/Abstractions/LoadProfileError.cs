/*
 * Outcome codes for loading a profile; None is zero, which makes it the enum's default value.
 */
namespace ALDENO.ExternalRatings.Abstractions;

public enum LoadProfileError
{
	None,
	IncorrectUri,
	UnavailableUri,
	IncorrectId,
	ParsingError
}
