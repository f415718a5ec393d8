/*
 * Tests Geocoding's readable text for a point. Each test builds a Geocoding with a GeocodeClient
 * and a new in-memory cache, so no result carries over between tests.
 */
using ALDENO.Cache;
using ALDENO.Services;
using GeocodeSharp.Google;
using Microsoft.Extensions.Caching.Memory;
using Xunit;

namespace ALDENO.Tests.Geo;

public class GeocodingTests
{
    private static Geocoding CreateGeocoding()
        => new(new GeocodeClient("local"), new CacheProvider(new MemoryCache(new MemoryCacheOptions())));

    [Fact]
    public async Task A_location_reads_as_the_nearest_place_in_the_given_language()
    {
        // A few kilometres from the centre of Kazan; CreatePoint takes longitude first.
        var point = Geocoding.CreatePoint(49.15, 55.80)!;

        var text = await CreateGeocoding().GetReadableLocationAsync(point.Coordinate, "ru");

        // A point near a place reads as "city, country" in the requested language.
        Assert.Equal("Казань, Россия", text);
    }

    [Fact]
    public async Task A_location_far_from_any_place_reads_as_its_coordinates()
    {
        // The middle of the Atlantic.
        var point = Geocoding.CreatePoint(-40.25, 30.5)!;

        var text = await CreateGeocoding().GetReadableLocationAsync(point.Coordinate, "en");

        // With no place nearby, the text is latitude then longitude, the reverse of CreatePoint's
        // argument order.
        Assert.Equal("30.5, -40.25", text);
    }
}
