namespace ALDENO.Configuration;

/// <summary>Where the db-ip city database lives and where it is downloaded from.</summary>
public class IpGeoOptions
{
    /// <summary>Folder holding the .mmdb.</summary>
    public string? DatabaseDirectory { get; set; }

    /// <summary>Turns the IP lookup on or off.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>Download URL template; <c>{0:yyyy-MM}</c> takes the file's month.</summary>
    public string DownloadUrl { get; set; }
        = "https://download.db-ip.com/free/dbip-city-lite-{0:yyyy-MM}.mmdb.gz";
}
