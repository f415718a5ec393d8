namespace ALDENO.Services.Abstractions;

using NetTopologySuite.Geometries;
using System.Threading.Tasks;

/// <summary>
/// Three async string lookups for a position: a short address from latitude and longitude or from a
/// NetTopologySuite Coordinate, and a readable location from a Coordinate.
/// </summary>
public interface IGeocoding
{
	Task<string> GetShortAddressAsync(
		double latitude,
		double longitude,
		string language);

	Task<string> GetShortAddressAsync(
		Coordinate coordinate,
		string languageCode);

	Task<string> GetReadableLocationAsync(
		Coordinate coordinate,
		string languageCode);
}
