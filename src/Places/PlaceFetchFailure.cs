namespace ALDENO.Places;

/// <summary>
/// Why a place lookup could not be fetched.
/// </summary>
public enum PlaceFetchFailure
{
    /// <summary>
    /// The lookup succeeded.
    /// </summary>
    None,
    NotFound,
    Refused,
    RedirectedOffAllowlist,
    Unavailable,
    /// <summary>
    /// No lookup was attempted.
    /// </summary>
    Skipped,
}
