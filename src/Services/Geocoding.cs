using System.Globalization;
using GeocodeSharp.Google;
using NetTopologySuite.Geometries;
using ALDENO.Cache;
using ALDENO.Services.Abstractions;

namespace ALDENO.Services;

/// <summary>
/// Reverse geocoding through the geocode client, with each address cached per coordinates and
/// language. A point with no place nearby reads as its coordinates, since callers put the text
/// straight into a message.
/// </summary>
public class Geocoding(IGeocodeClient geocodeClient, ICacheProvider cacheProvider) : IGeocoding
{
    // The spatial reference of stored locations: WGS 84 longitude and latitude.
    private const int Wgs84 = 4326;

    private readonly IGeocodeClient _geocodeClient = geocodeClient;
    private readonly ICacheProvider _cacheProvider = cacheProvider;

    /// <summary>
    /// Builds a WGS 84 point with X as longitude and Y as latitude, or null when either is
    /// missing, such as a message with no location.
    /// </summary>
    public static Point? CreatePoint(double? longitude, double? latitude)
    {
        if (longitude is null || latitude is null)
            return null;

        return new Point(longitude.Value, latitude.Value) { SRID = Wgs84 };
    }

    /// <summary>
    /// The nearest place's address in <paramref name="language"/>, or an empty string when no
    /// place is found. The result is cached, an empty one too.
    /// </summary>
    public Task<string> GetShortAddressAsync(double latitude, double longitude, string language)
    {
        return _cacheProvider.GetShortAddressAsync(latitude, longitude, language, async () =>
        {
            var response = await _geocodeClient.ReverseGeocodeAsync(latitude, longitude, language);
            return response.Status == GeocodeStatus.Ok && response.Results.Length > 0
                ? response.Results[0].FormattedAddress
                : string.Empty;
        });
    }

    public Task<string> GetShortAddressAsync(Coordinate coordinate, string languageCode)
        => GetShortAddressAsync(coordinate.Y, coordinate.X, languageCode);

    /// <summary>
    /// The short address, or the coordinates as "latitude, longitude" when no place is found, so
    /// the text is never empty.
    /// </summary>
    public async Task<string> GetReadableLocationAsync(Coordinate coordinate, string languageCode)
    {
        var address = await GetShortAddressAsync(coordinate, languageCode);
        if (!string.IsNullOrEmpty(address))
            return address;

        return string.Format(CultureInfo.InvariantCulture, "{0:0.#####}, {1:0.#####}", coordinate.Y, coordinate.X);
    }
}
