namespace ALDENO.Places;

/// <summary>
/// The HTTP operations the bot performs outside of Nominatim: resolving short map links and
/// reading provider pages.
/// </summary>
public interface IPlaceHttp
{
    /// <summary>
    /// Returns where the redirect chain of <paramref name="url"/> ends up.
    /// </summary>
    Task<PlaceRedirect> GetRedirectTargetAsync(Uri url, CancellationToken cancellationToken);

    /// <summary>
    /// A provider page fetch.
    /// </summary>
    Task<PlacePage> GetPageAsync(Uri url, string language, CancellationToken cancellationToken);
}
