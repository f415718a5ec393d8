using ALDENO.Types;

namespace ALDENO.ExternalRatings.Models;

/// <summary>
/// A player's profile on an external rating site.
/// </summary>
public class ExternalProfile
{
	public int Id { get; set; }
	public string Name { get; set; } = string.Empty;
	/// <summary>
	/// Ratings by hand; a hand without a rating on the site is absent.
	/// </summary>
	public Dictionary<HandType, ExternalRatingInfo> RatingInfo { get; set; } = [];
	public string? City { get; set; }
	public int? BornYear { get; set; }
}
