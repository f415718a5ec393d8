using NetTopologySuite.Geometries;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// What one import pass needs to know about a player before checking them
/// against the IP database: the authenticated last-known location if there is
/// one, and the country the site itself says the player is in. A player with
/// no last-known location is still returned, so the pass can warn someone about
/// them instead of pretending they were checked.
/// </summary>
public record PlayerCountrySource(Point? Location, string? LiveCountryCode);
