namespace ALDENO.ExternalRatings.Models;

/// <summary>
/// One hand's rating on an external rating site, in the site's own scale.
/// </summary>
public class ExternalRatingInfo
{
	public int Rating { get; set; }
	public int Games { get; set; }
	public int Wins { get; set; }
	public int Tournaments { get; set; }
	public DateTime LatestTournamentDate { get; set; }
}
