using ALDENO.Types;

namespace ALDENO.ExternalRatings.Models;

/// <summary>
/// A game of an RTTF tournament; null scores mean a walkover.
/// </summary>
public record RttfGame(
	int Player1RttfId,
	string Player1Name,
	HandType Player1HandType,
	int Player2RttfId,
	string Player2Name,
	HandType Player2HandType,
	int? Score1,
	int? Score2);
