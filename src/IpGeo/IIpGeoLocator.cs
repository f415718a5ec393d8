using System.Net;

namespace ALDENO.IpGeo;

/// <summary>
/// Looks up the geographic location of an IPv4/IPv6 address from a local MaxMind GeoLite2 City database.
/// No external requests are involved: the database is read in-process from a file on disk.
/// </summary>
public interface IIpGeoLocator
{
    /// <summary>
    /// Returns the location of <paramref name="address"/>, or <see langword="null"/> when the database
    /// doesn't contain the address (private, reserved, or unknown) or when no database file is loaded.
    /// </summary>
    IpGeoLocation Locate(IPAddress address);
}
