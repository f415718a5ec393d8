// Replacement of the GeocodeSharp.Google package, which NuGet does not serve. Instead of asking an
// online service it answers from places.json, a list of real towns and cities shipped inside this
// library, so it works offline and knows only those places.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GeocodeSharp.Google;

/// <summary>
/// Reverse geocoding against the bundled list of places: a point gets the nearest place within
/// <see cref="MaxDistanceKilometers"/>, and no result when no place is that close.
/// </summary>
public class GeocodeClient : IGeocodeClient
{
    /// <summary>
    /// A point farther than this from every place has no result.
    /// </summary>
    public const double MaxDistanceKilometers = 50;

    private const string DefaultLanguage = "en";
    private const double EarthRadiusKilometers = 6371.0;

    private static readonly Lazy<Place[]> Places = new(LoadPlaces);

    /// <summary>
    /// The key of the online service is accepted for the caller's sake; the bundled list needs
    /// none, so it may be null.
    /// </summary>
    public GeocodeClient(string? apiKey)
    {
    }

    /// <inheritdoc />
    public Task<GeocodeResponse> ReverseGeocodeAsync(double latitude, double longitude, string? language = null)
    {
        var nearest = Places.Value
            .Select(place => (Place: place, Distance: DistanceKilometers(latitude, longitude, place.Latitude, place.Longitude)))
            .Where(candidate => candidate.Distance <= MaxDistanceKilometers)
            .OrderBy(candidate => candidate.Distance)
            .Select(candidate => candidate.Place)
            .FirstOrDefault();

        var response = nearest is null
            ? new GeocodeResponse { Status = GeocodeStatus.ZeroResults }
            : new GeocodeResponse
            {
                Status = GeocodeStatus.Ok,
                Results = [new GeocodeResult { FormattedAddress = nearest.NameIn(language) }],
            };
        return Task.FromResult(response);
    }

    private static double DistanceKilometers(double latitude1, double longitude1, double latitude2, double longitude2)
    {
        static double Radians(double degrees) => degrees * Math.PI / 180.0;

        var dLatitude = Radians(latitude2 - latitude1);
        var dLongitude = Radians(longitude2 - longitude1);
        var h = Math.Sin(dLatitude / 2) * Math.Sin(dLatitude / 2)
            + Math.Cos(Radians(latitude1)) * Math.Cos(Radians(latitude2)) * Math.Sin(dLongitude / 2) * Math.Sin(dLongitude / 2);
        return 2 * EarthRadiusKilometers * Math.Asin(Math.Min(1, Math.Sqrt(h)));
    }

    private static Place[] LoadPlaces()
    {
        using var stream = typeof(GeocodeClient).Assembly.GetManifestResourceStream("GeocodeSharp.Google.places.json")
            ?? throw new InvalidOperationException("Embedded resource 'GeocodeSharp.Google.places.json' not found.");
        return JsonSerializer.Deserialize<Place[]>(stream)
            ?? throw new InvalidOperationException("The list of places failed to deserialize.");
    }

    private sealed class Place
    {
        [JsonPropertyName("lat")]
        public double Latitude { get; init; }

        [JsonPropertyName("lon")]
        public double Longitude { get; init; }

        /// <summary>
        /// "Place, Country" by language code.
        /// </summary>
        [JsonPropertyName("names")]
        public Dictionary<string, string> Names { get; init; } = [];

        public string NameIn(string? language)
        {
            // "ru-RU" is looked up as "ru".
            var code = (language ?? DefaultLanguage).Split('-', '_')[0].ToLowerInvariant();
            return Names.TryGetValue(code, out var name) ? name : Names[DefaultLanguage];
        }
    }
}
