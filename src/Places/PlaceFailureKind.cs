namespace ALDENO.Places;

public enum PlaceFailureKind
{
    /// <summary>
    /// The response could not be read.
    /// </summary>
    Unreadable,
    ParserError,
    /// <summary>
    /// An upstream dependency refused the request.
    /// </summary>
    Refused,
    RedirectedOffAllowlist,
    /// <summary>
    /// The dependency could not be reached.
    /// </summary>
    Unavailable,
}
