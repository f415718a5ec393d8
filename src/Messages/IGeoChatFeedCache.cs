using ALDENO.DataProviders.Models;

namespace ALDENO.Messages;

/// <summary>
/// The most recent messages, kept newest-first. Callbacks look messages up by id, and a live message
/// is added and seen-stamped in place instead of re-querying the feed.
/// </summary>
public interface IGeoChatFeedCache
{
    /// <summary>
    /// The cached snapshot, loaded once on first use.
    /// </summary>
    Task<GeoChatFeedSnapshot> GetAsync(Func<int, Task<List<GeoChatMessageModel>>> loader);

    /// <summary>
    /// Adds a message the writer has already committed.
    /// </summary>
    void Append(GeoChatMessageModel message);

    /// <summary>
    /// Applies seen stamps to the cached messages.
    /// </summary>
    void MarkSeen(IReadOnlyCollection<int> messageIds, DateTime seenAt);

    /// <summary>
    /// Drops messages hidden in the database.
    /// </summary>
    void Remove(IReadOnlyCollection<int> messageIds);

    /// <summary>
    /// Reinstates messages when a database hide failed to commit.
    /// </summary>
    void Restore(IReadOnlyCollection<GeoChatMessageModel> messages);

    /// <summary>
    /// Updates a message's report mark counts. Returns false on a cache miss, so the caller
    /// re-reads the message rather than losing the mark.
    /// </summary>
    bool SetReportMarks(int messageId, int openReports, int openReporters);
}
