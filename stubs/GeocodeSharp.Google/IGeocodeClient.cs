// Replacement of the GeocodeSharp.Google package, which NuGet does not serve: only the members ALDENO calls.
namespace GeocodeSharp.Google;

/// <summary>
/// Turns coordinates into place names.
/// </summary>
public interface IGeocodeClient
{
    /// <summary>
    /// Finds the named place nearest to a point, with its name in <paramref name="language"/> (a
    /// language code such as "en" or "ru"; English where the place has no name in it).
    /// </summary>
    Task<GeocodeResponse> ReverseGeocodeAsync(double latitude, double longitude, string? language = null);
}
