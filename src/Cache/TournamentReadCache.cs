using System.Collections.Concurrent;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;
using ALDENO.DataProviders.Models;

namespace ALDENO.Cache;

/// <summary>
/// Caches tournament reads for 60 seconds per tournament and flag set; Invalidate evicts every flag
/// variant of a tournament at once through a shared cancellation token.
/// </summary>
public sealed class TournamentReadCache(IMemoryCache _cache) : ITournamentReadCache
{
    private static readonly TimeSpan Ttl = TimeSpan.FromSeconds(60);

    private readonly ConcurrentDictionary<int, CancellationTokenSource> _tokens = new();
    private readonly ConcurrentDictionary<int, SemaphoreSlim> _loadGates = new();

    public async Task<TournamentModel?> GetOrLoadAsync(int tournamentId, TournamentIncludeFlags flags, Func<Task<TournamentModel?>> loader)
    {
        var key = Key(tournamentId, flags);
        if (_cache.TryGetValue(key, out TournamentModel? hit))
        {
            return hit;
        }

        // One gate per tournament, so concurrent misses wait for a single loader call instead of
        // all querying at once.
        var gate = _loadGates.GetOrAdd(tournamentId, _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync();
        try
        {
            // Checked again under the gate because another reader may have filled the entry while
            // this one waited.
            if (_cache.TryGetValue(key, out hit))
            {
                return hit;
            }

            // The token is taken before loading, so an invalidation during the load makes the
            // result skip the cache.
            var token = SnapshotToken(tournamentId);
            var loaded = await loader();
            // Null results are never cached, so a missing tournament is looked up again on every
            // read.
            if (loaded == null)
            {
                return null;
            }

            // If the tournament was invalidated between the snapshot and the load, return the freshly loaded data
            // without caching it — the next reader rebuilds against the new token.
            if (token.IsCancellationRequested)
            {
                return loaded;
            }

            var entryOptions = new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = Ttl,
            }.AddExpirationToken(new CancellationChangeToken(token));

            // Cancelling the token evicts this entry along with the other flag variants of the
            // same tournament.
            _cache.Set(key, loaded, entryOptions);
            return loaded;
        }
        finally
        {
            gate.Release();
        }
    }

    public void Invalidate(int tournamentId)
    {
        if (_tokens.TryRemove(tournamentId, out var old))
        {
            old.Cancel();
            old.Dispose();
        }
        // The gate is dropped so a later reader creates a new one; a reader already holding the
        // old gate still releases that old instance.
        _loadGates.TryRemove(tournamentId, out _);
    }

    private CancellationToken SnapshotToken(int tournamentId)
    {
        var src = _tokens.GetOrAdd(tournamentId, _ => new CancellationTokenSource());
        try
        {
            return src.Token;
        }
        catch (ObjectDisposedException)
        {
            // Lost the race against Invalidate: that caller already cancelled and removed this source.
            // Return an already-cancelled token; readers self-bypass the cache when cancellation is observed.
            return new CancellationToken(canceled: true);
        }
    }

    private static string Key(int tournamentId, TournamentIncludeFlags flags)
        => $"tourn-detail:{tournamentId}:{(int)flags}";
}
