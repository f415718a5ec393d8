/*
 * Two tournament states; Completed is zero, so it is the default value.
 */
namespace ALDENO.ExternalRatings.Models;

public enum TournamentStatus
{
	Completed,
	NotFinished
}
