/*
 * Range options for statistics queries; default(StatsRange) is ThreeMonths, the first member.
 */
namespace ALDENO.Types.ApiResponses.Statistics;

public enum StatsRange
{
	ThreeMonths,
	TwelveMonths,
	All,
}
