namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when occurs a timeout exception for an external tournament request
/// </summary>
[Serializable]
public class TournamentTimeoutException : Exception {
    public Uri Uri { get; }

    public TournamentTimeoutException(Uri uri)
        : base("The request was canceled due to the configured HttpClient.Timeout of 30 seconds elapsing.") {
        // Kept so callers can report which request timed out.
        Uri = uri;
    }
}
