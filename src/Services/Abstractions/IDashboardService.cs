namespace ALDENO.Services.Abstractions;

using System.Threading;
using System.Threading.Tasks;
using ALDENO.Types;
using ALDENO.Types.ApiResponses;

/// <summary>
/// Returns DashboardData for a player id and a HandType, with an optional cancellation token.
/// </summary>
public interface IDashboardService
{
	Task<DashboardData> GetDashboardAsync(
		int playerId,
		HandType handType,
		CancellationToken cancellationToken = default);
}
