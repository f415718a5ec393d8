using ALDENO.DataProviders;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Storage behind once-only mutations. A key is bound to the payload it first carried and the response
/// the request produced.
/// </summary>
public interface IIdempotencyRepository
{
    /// <summary>
    /// Takes the key for this exact request, or returns the stored outcome.
    /// </summary>
    Task<IdempotencyClaim> ClaimAsync(int playerId, byte[] keyHash, byte[] requestHash, TimeSpan retention, TimeSpan inProgressTimeout, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns false once the lock has been taken over, in which case the work ran under a claim that
    /// may already be stale and the response must not be stored.
    /// </summary>
    Task<bool> CompleteAsync(long id, long lockToken, int statusCode, string contentType, string location, byte[] responseBody, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gives a claim back using the lock token that acquired it, so a retry can take the key.
    /// </summary>
    Task ReleaseAsync(long id, long lockToken, CancellationToken cancellationToken = default);

    /// <summary>
    /// Purges entries older than the retention period and returns how many were removed.
    /// </summary>
    Task<int> DeleteExpiredAsync(TimeSpan retention, CancellationToken cancellationToken = default);
}
