using NetTopologySuite.Geometries;

namespace ALDENO.Services.Abstractions;

/// <summary>
/// Reverse-geocodes a coordinate to an ISO 3166-1 alpha-2 country code (e.g.
/// "PL", "GB").
/// </summary>
public interface ICountryGeocoder
{
    /// <summary>
    /// Resolves the country for a point.
    /// </summary>
    string ResolveCountryCode(Point point);

    /// <summary>
    /// Resolves the country for a single lat/long point.
    /// </summary>
    string ResolveCountryCode(double latitude, double longitude);
}
