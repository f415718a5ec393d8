namespace ALDENO.RatingSystems;

using System.Threading.Tasks;
using ALDENO.DataProviders.Models;

/// <summary>
/// Rating updates for games and tournament matches, each returning a GameModel. A game is confirmed
/// by id and player, and a tournament game is confirmed or recovered. A match is confirmed from two
/// hands with an optional Telegram chat id, or re-rated with new decimal scores.
/// </summary>
public interface IRatingCalculator
{
	Task<GameModel> ConfirmGameAndUpdateRatingAsync(
		int gameId,
		int playerId);

	Task<GameModel> RecoverTournamentGameRatingAsync(GameModel game);

	Task<GameModel> ConfirmTournamentGameAndUpdateRatingAsync(GameModel game);

	Task<GameModel> ConfirmTournamentMatchAsync(
		TournamentMatchModel match,
		HandModel hand1,
		HandModel hand2,
		long? telegramChatId = null);

	Task<GameModel> ReRateTournamentMatchAsync(int gameId, decimal newScore1, decimal newScore2);
}
