using ALDENO.Types;

namespace ALDENO.ExternalRatings.Models;

/// <summary>
/// A tournament loaded from an external rating site, with its games and the players' ratings.
/// </summary>
public record ExternalTournament
{
	public string Name { get; init; } = string.Empty;
	public Uri Uri { get; init; } = null!;
	public DateTime Date { get; init; }
	public TournamentStatus Status { get; init; }
	public List<RttfGame> Games { get; init; } = [];
	public int GamesCount { get; init; }
	public int PlayersCount { get; init; }
	public int ImportedGamesCount { get; init; }
	public int ImportedPlayersCount { get; init; }
	/// <summary>
	/// Rating of each player at the tournament, by RTTF id, in this service's scale.
	/// </summary>
	public Dictionary<int, int> PlayerRatings { get; init; } = [];
	/// <summary>
	/// RTTF tournaments count of each player, by RTTF id, filled as it becomes known.
	/// </summary>
	public Dictionary<int, int> PlayerTournamentsCount { get; init; } = [];
	/// <summary>
	/// Id of the stored tournament; 0 until it is stored.
	/// </summary>
	public int DbId { get; set; }
	public TelegramIds TelegramIds { get; set; }
}
