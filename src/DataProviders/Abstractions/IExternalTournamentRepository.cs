/*
 * Stores imported external tournaments. A tournament is registered from its normalized URL, name,
 * date, importing player, finished state and Telegram ids. It can be found by id, by Telegram ids
 * or by normalized link. The repository also lists a tournament's games, reverts one for a player
 * id, and lists unfinished tournaments.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

public interface IExternalTournamentRepository
{
	Task<ExternalTournamentModel> RegisterNewExternalTournamentAsync(string normalizedUrl, string name, DateTime tournamentDate, PlayerModel importedBy, bool isFinished, TelegramIds ids);
	Task<ExternalTournamentModel?> GetExternalTournamentAsync(int tournamentId);
	Task<ExternalTournamentModel?> GetExternalTournamentByTelegramIdsAsync(TelegramIds ids);
	Task<ExternalTournamentModel?> GetExternalTournamentByLinkAsync(string normalizedUrl);
	Task<List<GameModel>> GetExternalTournamentGamesAsync(int tournamentId);
	/// <summary>
	/// Returns a nullable model, so callers must handle the case where nothing is returned.
	/// </summary>
	Task<ExternalTournamentModel?> RevertExternalTournamentAsync(int tournamentId, int revertedById);
	Task<List<ExternalTournamentModel>> GetUnfinishedExternalTournamentsAsync(bool onlyNotExpired, CancellationToken cancellationToken = default);
	/// <summary>
	/// ids and isFinished are both optional and default to null.
	/// </summary>
	Task<ExternalTournamentModel?> UpdateExternalTournamentDataAsync(int tournamentId, TelegramIds? ids = null, bool? isFinished = null, CancellationToken cancellationToken = default);
}
