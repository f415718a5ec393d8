namespace ALDENO.Places;

/// <summary>
/// Stable channel names of the place-service failure alarm.
/// </summary>
public static class PlaceChannels
{
    /// <summary>
    /// These values name alarm channels, so renaming one splits its history.
    /// </summary>
    public const string ShortLink = "short";
    public const string GooglePage = "page";
    public const string Reverse = "reverse";
}
