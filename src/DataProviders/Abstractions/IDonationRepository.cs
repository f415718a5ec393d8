using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Donations page: the donation ledger, the month FIX verdicts, and the per-day visit/click counters.
/// </summary>
public interface IDonationRepository
{
    /// <summary>
    /// The earliest game played, or null for an empty database; anchors the monthly stats so no
    /// month before the first game is shown.
    /// </summary>
    Task<DateTime?> GetFirstGameDateAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Every (Year, Month) already given a FIX verdict, ordered Year/Month.
    /// </summary>
    Task<IReadOnlyList<DonationMonthModel>> GetFixedMonthsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Records a FIX verdict for each given month (every row shares <paramref name="expenses"/>).
    /// </summary>
    Task FixMonthsAsync(
        IReadOnlyCollection<(int year, int month)> months,
        decimal expenses,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Donation totals grouped by month within the window, feeding the monthly stats.
    /// </summary>
    Task<IReadOnlyList<MonthlyDonations>> GetMonthlyDonationsAsync(
        DateTime from,
        DateTime to,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The ledger entries between the two dates.
    /// </summary>
    Task<IReadOnlyList<DonationModel>> GetDonationsAsync(DateTime from, DateTime to, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the stored donation with its id, recording who entered it.
    /// </summary>
    Task<DonationModel> AddDonationAsync(decimal amount, int createdById, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns false when there is no donation with that id or it lies outside the window; the window
    /// stops page links from deleting arbitrary ids.
    /// </summary>
    Task<bool> DeleteDonationAsync(int id, DateTime from, DateTime to, int deletedById, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds one visit or click to the day's counter.
    /// </summary>
    Task IncrementPageStatAsync(DateTime date, DonationPageEvent pageEvent, CancellationToken cancellationToken = default);

    /// <summary>
    /// Per-day visit and click counters within the window.
    /// </summary>
    Task<IReadOnlyList<DonationPageStatModel>> GetPageStatsAsync(
        DateTime from,
        DateTime to,
        CancellationToken cancellationToken = default);
}
