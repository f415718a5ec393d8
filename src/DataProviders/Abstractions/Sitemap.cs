namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Ids of the pages the sitemap lists.
/// </summary>
public record Sitemap(List<int> TournamentIds, List<int> VenueIds);
