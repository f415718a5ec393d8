namespace ALDENO.DataProviders;

/// <summary>
/// Well-known keys of the shared key-value store, so the components that read the same entry stay in
/// agreement instead of each spelling the name out.
/// </summary>
public static class KeyValueStoreKeys
{
    /// <summary>RTTF throttle state of the direct route.</summary>
    public const string RttfRateLimit = "Rttf.RateLimit";

    /// <summary>RTTF throttle state of the proxy route, counted separately from the direct one.</summary>
    public const string RttfRateLimitProxy = "Rttf.RateLimit.Proxy";

    /// <summary>The single cookie jar both channels share.</summary>
    public const string RttfCookies = "Rttf.Cookies";
}
