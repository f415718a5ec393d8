using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MySqlConnector;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders;

/// <summary>
/// MySQL-backed implementation of <see cref="IIdempotencyRepository"/>.
/// </summary>
internal class IdempotencyRepository : SqlServicesBase, IIdempotencyRepository
{
    /// <summary>
    /// How many times <see cref="ClaimAsync"/> may loop before it gives up and reports an in-progress conflict — this is a concurrency limit, not an error path.
    /// </summary>
    private const int MaxClaimRounds = 3;

    /// <inheritdoc />
    public IdempotencyRepository(ILoggerFactory loggerFactory, string connectionString, TimeProvider timeProvider)
        : base(loggerFactory, connectionString, timeProvider)
    {
    }

    /// <inheritdoc />
    public async Task<IdempotencyClaim> ClaimAsync(int playerId, byte[] keyHash, byte[] requestHash, TimeSpan retention, TimeSpan inProgressTimeout, CancellationToken cancellationToken = default)
    {
        // One token per call; it is kept across rounds so a row this call inserted or took over is
        // still recognised as its own on a later round.
        long lockToken = Random.Shared.NextInt64();
        DateTime now = ToSecond(_now());

        using TTRatingDB context = GetContext();

        for (int round = 0; round < MaxClaimRounds; round++)
        {
            // Refreshed each round so expiry and lock checks use the time of this attempt,
            // truncated to whole seconds like the stored values.
            now = ToSecond(_now());

            // Drop anything a previous round left tracked so it is not saved again with this insert.
            context.ChangeTracker.Clear();

            IdempotencyKeyModel model = new()
            {
                PlayerId = playerId,
                KeyHash = keyHash,
                RequestHash = requestHash,
                LockToken = lockToken,
                LockedAt = now,
                CreatedAt = now
            };

            context.IdempotencyKeys.Add(model);

            try
            {
                await context.SaveChangesAsync(cancellationToken);
                return new IdempotencyClaim(IdempotencyClaimStatus.Acquired, model);
            }
            catch (DbUpdateException exception) when (exception.InnerException is MySqlException { Number: 1062 })
            {
                // The failed entity stays tracked in the Added state; clearing it keeps the next
                // round's insert from retrying it.
                context.ChangeTracker.Clear();
            }

            IdempotencyKeyModel? existing = await context.IdempotencyKeys.AsNoTracking()
                .FirstOrDefaultAsync(k => k.PlayerId == playerId && k.KeyHash == keyHash, cancellationToken);

            if (existing == null)
            {
                // The insert conflicted on this exact key, but the row was removed before it could be
                // read back. Retry the insert.
                continue;
            }

            if (existing.LockToken == lockToken)
            {
                return new IdempotencyClaim(IdempotencyClaimStatus.Acquired, existing);
            }

            // Checked before the request hash so an expired row with a different payload is
            // deleted and reused instead of reported as a mismatch.
            if (existing.CreatedAt < now - retention)
            {
                // Retention has lapsed — the guarantee this row provides is spent, reclaim it.
                await context.IdempotencyKeys.Where(k => k.Id == existing.Id).ExecuteDeleteAsync(cancellationToken);
                continue;
            }

            // The same key with a different request body is refused rather than replayed, even
            // when the stored response is complete.
            if (!existing.RequestHash.AsSpan().SequenceEqual(requestHash))
            {
                return new IdempotencyClaim(IdempotencyClaimStatus.Mismatch, existing);
            }

            if (existing.StatusCode != null)
            {
                return new IdempotencyClaim(IdempotencyClaimStatus.Completed, existing);
            }

            // A lock taken at 12:00:00 with a 30 second timeout counts as in progress until
            // 12:00:30; after that it may be taken over.
            if (existing.LockedAt > now - inProgressTimeout)
            {
                return new IdempotencyClaim(IdempotencyClaimStatus.InProgress, existing);
            }

            // The prior attempt looks abandoned. Compare both status and lock_token so two retries racing
            // to take over cannot both win: only the holder of the expected token updates the row.
            int updated = await context.IdempotencyKeys
                .Where(k => k.Id == existing.Id && k.StatusCode == null && k.LockToken == existing.LockToken)
                .ExecuteUpdateAsync(s => s
                    .SetProperty(k => k.LockToken, lockToken)
                    .SetProperty(k => k.LockedAt, now), cancellationToken);

            // Zero rows means another caller changed the token or completed the row first, so the
            // loop reads the row again.
            if (updated == 1)
            {
                // Mirrors the update on the detached copy so the caller sees the token it now
                // holds.
                existing.LockToken = lockToken;
                existing.LockedAt = now;
                return new IdempotencyClaim(IdempotencyClaimStatus.Acquired, existing);
            }
        }

        // The key kept resolving into rows that were reclaimed or stolen out from under us, every round.
        // Treat it as still in progress rather than looping forever.
        return new IdempotencyClaim(IdempotencyClaimStatus.InProgress, new IdempotencyKeyModel
        {
            PlayerId = playerId,
            KeyHash = keyHash,
            RequestHash = requestHash,
            LockedAt = now,
            CreatedAt = now
        });
    }

    /// <inheritdoc />
    public async Task<bool> CompleteAsync(long id, long lockToken, int statusCode, string? contentType, string? location, byte[]? responseBody, CancellationToken cancellationToken = default)
    {
        using TTRatingDB context = GetContext();

        // Only the current lock holder may store the response, and only once; a caller whose lock
        // was taken over gets false.
        int updated = await context.IdempotencyKeys
            .Where(k => k.Id == id && k.LockToken == lockToken && k.StatusCode == null)
            .ExecuteUpdateAsync(s => s
                .SetProperty(k => k.StatusCode, statusCode)
                .SetProperty(k => k.ContentType, contentType)
                .SetProperty(k => k.Location, location)
                .SetProperty(k => k.ResponseBody, responseBody), cancellationToken);

        return updated == 1;
    }

    /// <inheritdoc />
    public async Task ReleaseAsync(long id, long lockToken, CancellationToken cancellationToken = default)
    {
        using TTRatingDB context = GetContext();

        // Deletes only an unfinished row still held by this token, so a completed response or
        // another caller's claim survives.
        await context.IdempotencyKeys
            .Where(k => k.Id == id && k.LockToken == lockToken && k.StatusCode == null)
            .ExecuteDeleteAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<int> DeleteExpiredAsync(TimeSpan retention, CancellationToken cancellationToken = default)
    {
        using TTRatingDB context = GetContext();

        // Unlike the claim path, the cutoff is not truncated to seconds.
        DateTime cutoff = _now() - retention;

        return await context.IdempotencyKeys.Where(k => k.CreatedAt < cutoff).ExecuteDeleteAsync(cancellationToken);
    }

    /// <summary>
    /// Drops the fraction of a second, keeping the kind.
    /// </summary>
    private static DateTime ToSecond(DateTime value)
        => new(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Kind);
}
