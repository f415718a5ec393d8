namespace ALDENO.DataProviders.Statistics;

/// <summary>A player's location.</summary>
public sealed record PlayerLocationRow(int PlayerId, double Longitude, double Latitude);
