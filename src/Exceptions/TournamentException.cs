namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when occurs an uncategorized tournament exception
/// </summary>
[Serializable]
public class TournamentException : Exception {
    public TournamentException()
        : base("Uncategorized tournament exception") { }

    /// <summary>
    /// The id appears only in the message and is not kept as a property.
    /// </summary>
    public TournamentException(int tournamentId)
        : base($"Uncategorized tournament {tournamentId} exception") { }

    /// <summary>
    /// The original exception is kept as the inner exception.
    /// </summary>
    public TournamentException(Exception exception)
        : base("Uncategorized tournament exception", exception) { }
}
