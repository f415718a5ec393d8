using ALDENO.Types.ApiResponses.Statistics;

namespace ALDENO.Services.Abstractions;

/// <summary>
/// Registration and country statistics over a selectable range.
/// </summary>
public interface IStatsService
{
	/// <summary>
	/// Range picks a window ending now; All spans the whole history.
	/// </summary>
	Task<RegistrationStatsResponse> GetRegistrationsAsync(StatsRange range, CancellationToken cancellationToken = default);

	/// <summary>
	/// Uses the same StatsRange as registrations, so both views stay comparable for one selection.
	/// </summary>
	Task<CountryStatsResponse> GetCountriesAsync(StatsRange range, CancellationToken cancellationToken = default);

	/// <summary>Recalculates the statistics and returns the moment of recalculation.</summary>
	Task<DateTime> RecalculateAsync(CancellationToken cancellationToken = default);

	/// <summary>The moment of the last recalculation, or null when never recalculated.</summary>
	Task<DateTime?> GetLastRecalculatedAtAsync(CancellationToken cancellationToken = default);
}
