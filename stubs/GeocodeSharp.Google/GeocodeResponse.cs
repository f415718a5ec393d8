// Replacement of the GeocodeSharp.Google package, which NuGet does not serve: only the members ALDENO calls.
namespace GeocodeSharp.Google;

/// <summary>
/// The answer to a geocoding request.
/// </summary>
public class GeocodeResponse
{
    public GeocodeStatus Status { get; init; }

    /// <summary>
    /// The places found, nearest first; empty unless <see cref="Status"/> is <see cref="GeocodeStatus.Ok"/>.
    /// </summary>
    public GeocodeResult[] Results { get; init; } = [];
}

/// <summary>
/// One place found by a geocoding request.
/// </summary>
public class GeocodeResult
{
    /// <summary>
    /// The place and its country, e.g. "Kazan, Russia".
    /// </summary>
    public string FormattedAddress { get; init; } = "";
}

/// <summary>
/// Whether a geocoding request found anything.
/// </summary>
public enum GeocodeStatus
{
    Ok,

    /// <summary>
    /// The request was valid but no place was found.
    /// </summary>
    ZeroResults,
}
