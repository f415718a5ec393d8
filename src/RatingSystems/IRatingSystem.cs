namespace ALDENO.RatingSystems;

using ALDENO.DataProviders.Models;

/// <summary>
/// One method takes two hands and their decimal scores and returns two new int ratings through out
/// parameters; isQualified defaults to false and canIncreaseRating400 to true.
/// </summary>
public interface IRatingSystem
{
	void CalculateNewRating(
		HandModel player1,
		HandModel player2,
		decimal score1,
		decimal score2,
		out int newRating1,
		out int newRating2,
		bool isQualified = false,
		bool canIncreaseRating400 = true);
}
