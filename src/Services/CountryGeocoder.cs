using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using NetTopologySuite.Geometries;
using ALDENO.Services.Abstractions;

namespace ALDENO.Services;

/// <summary>
/// Resolves a country from a geo point locally, with no network dependency,
/// off an embedded bounding-box dataset (<c>countries.json</c>).
/// A point can fall inside 2+ country boxes
/// (microstates inside larger ones), so the lookup is deterministic: it
/// returns the code with the smallest bounding-box area that contains the
/// point, breaking ties by ascending ISO alpha-2. Stateless after
/// construction; safe to resolve concurrently.
/// </summary>
public sealed class CountryGeocoder : ICountryGeocoder
{
	private readonly CountryBox[] _boxes;

	/// <summary>Loads the embedded dataset once; resolution is then fully local.</summary>
	public CountryGeocoder()
	{
		_boxes = Load();
	}

	/// <inheritdoc />
	public string? ResolveCountryCode(Point? point)
	{
		// Point.Y is latitude and Point.X is longitude; swapping them would match the wrong box. A
		// null point resolves to null.
		return point is null ? null : ResolveCountryCode(point.Y, point.X);
	}

	/// <inheritdoc />
	public string? ResolveCountryCode(double latitude, double longitude)
	{
		// The array is pre-sorted at load (area asc, ties by Cc asc), so the
		// smallest-area, then Cc-ascending match is simply the first containing box.
		foreach (var box in _boxes)
		{
			// Bounds are inclusive, so a point on a shared edge matches both boxes and the sort
			// order picks the winner.
			if (box.Contains(latitude, longitude))
			{
				return box.Cc;
			}
		}

		// Null when no box contains the point, such as open ocean or an empty dataset.
		return null;
	}

	private static CountryBox[] Load()
	{
		// A missing resource fails construction at once rather than letting every lookup return
		// null.
		using var stream = Assembly.GetExecutingAssembly()
			.GetManifestResourceStream("ALDENO.Geography.countries.json")
			?? throw new InvalidOperationException("Embedded resource 'ALDENO.Geography.countries.json' not found.");
		var boxes = JsonSerializer.Deserialize<CountryBox[]>(
			stream,
			new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
			?? throw new InvalidOperationException("Country bounding-box dataset failed to deserialize.");

		// Pre-sort once at load: smallest bounding-box area first, ties by ascending
		// ISO alpha-2, so ResolveCountryCode's first containing box is the winner.
		Array.Sort(boxes, (a, b) =>
		{
			// Area is in squared degrees, not true surface area; a box 2 by 3 degrees has area 6
			// wherever it lies.
			var byArea = a.Area.CompareTo(b.Area);
			// Ordinal comparison keeps the tie-break independent of the current culture.
			return byArea != 0 ? byArea : string.CompareOrdinal(a.Cc, b.Cc);
		});

		return boxes;
	}

	private sealed record CountryBox(
		string Cc,
		double MinLat,
		double MinLng,
		double MaxLat,
		double MaxLng)
	{
		/// <summary>
		/// A box whose MinLng exceeds MaxLng gets a negative area, sorts first, and never matches
		/// Contains.
		/// </summary>
		public double Area => (MaxLat - MinLat) * (MaxLng - MinLng);

		public bool Contains(double lat, double lng)
		{
			return lat >= MinLat && lat <= MaxLat && lng >= MinLng && lng <= MaxLng;
		}
	}
}
