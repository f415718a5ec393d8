using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// The open and recently finished tournaments one player takes part in — the nav bar's
/// tournament dropdown.
/// </summary>
public interface IPlayerTournamentsRepository
{
    /// <summary>
    /// The entries behind one player's dropdown.
    /// </summary>
    Task<IReadOnlyList<PlayerTournamentEntry>> GetPlayerTournamentsAsync(int playerId, CancellationToken cancellationToken = default);
}
