/*
 * Two-way mapping between integer ratings, with Convert and ConvertBack each taking and returning
 * an int.
 */
namespace ALDENO.ExternalRatings.Abstractions;

public interface IRatingConverter
{
	int Convert(int rating);

	int ConvertBack(int rating);
}
