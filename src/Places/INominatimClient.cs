namespace ALDENO.Places;

/// <summary>
/// The lookups the bot makes against Nominatim.
/// </summary>
public interface INominatimClient
{
    /// <summary>
    /// The failure value is None when a card is returned.
    /// </summary>
    Task<(PlaceCard Card, PlaceFetchFailure Failure)> LookupAsync(
        string osmPlaceId,
        string language,
        CancellationToken cancellationToken);

    /// <summary>
    /// The name at a point, for a saved place that has none of its own.
    /// </summary>
    Task<(string Gist, PlaceFetchFailure Failure)> ReverseAsync(
        double latitude,
        double longitude,
        string language,
        CancellationToken cancellationToken);
}
