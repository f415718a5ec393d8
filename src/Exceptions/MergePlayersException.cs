namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when two players cannot be merged
/// </summary>
[Serializable]
public class MergePlayersException : Exception {
    /// <summary>
    ///  Contains the number of games that current players have together
    /// </summary>
    public int? GamesCount { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MergePlayersException"/> class.
    /// </summary>
    public MergePlayersException()
        : base("Unable to merge players") { }

    /// <summary>
    /// Initializes a new instance of the <see cref="MergePlayersException"/> class with a number of games that current players have together.
    /// </summary>
    /// <param name="gamesCount">The number of games that current players have together.</param>
    public MergePlayersException(int gamesCount)
        : base($"Unable to merge players as they have {gamesCount} common games") {
        // Players with common games cannot be merged; the count is kept for the message.
        GamesCount = gamesCount;
    }
}
