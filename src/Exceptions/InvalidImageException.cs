namespace ALDENO.Exceptions;

/// <summary>
/// Thrown when supplied image bytes are not a valid / recognised image or exceed the
/// configured dimension limits.
/// </summary>
public class InvalidImageException : Exception
{
    /// <summary>
    /// The inner exception is optional and defaults to null, so callers can raise this without an
    /// underlying decoder error.
    /// </summary>
    public InvalidImageException(string message, Exception innerException = null)
        : base(message, innerException)
    {
    }
}
