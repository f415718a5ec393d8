namespace ALDENO.Services;

/// <summary>
/// Underlying values rise in declaration order, from Beginner = 0 to InternationalMaster = 8, so
/// &lt; and &gt; compare ranks in that order.
/// </summary>
public enum Rank
{
	Beginner,
	Grade5,
	Grade4,
	Grade3,
	Grade2,
	Grade1,
	MasterCandidate,
	Master,
	InternationalMaster
}
