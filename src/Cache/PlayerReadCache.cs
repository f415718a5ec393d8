using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Caching.Memory;

namespace ALDENO.Cache
{
    /// <summary>
    /// Short TTL cache around player reads. Entries live for a minute, and
    /// only one load per key runs at a time.
    /// </summary>
    public sealed class PlayerReadCache(IMemoryCache _cache) : IPlayerReadCache
    {
        private readonly IMemoryCache _cache = _cache;
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _loadGates = new();

        private static readonly TimeSpan Ttl = TimeSpan.FromSeconds(60);

        public async Task<T> GetOrLoadAsync<T>(
            string key,
            Func<Task<T>> loader)
        {
            // A cached null counts as a hit, so a loader that returns null is not called again
            // until the TTL runs out.
            if (_cache.TryGetValue(key, out T? cached))
                return cached!;

            // Gate per key: the first miss loads, concurrent misses wait for
            // that load instead of each running their own query.
            var gate = _loadGates.GetOrAdd(key, static _ => new SemaphoreSlim(1, 1));
            await gate.WaitAsync();
            try
            {
                // Checked again under the gate: a waiter that got in after the first load finds
                // the value and skips the loader.
                if (_cache.TryGetValue(key, out cached))
                    return cached!;

                // If the loader throws, nothing is cached, and the next caller runs the load
                // again.
                var value = await loader();
                _cache.Set(key, value, new MemoryCacheEntryOptions
                {
                    AbsoluteExpirationRelativeToNow = Ttl
                });
                return value;
            }
            finally
            {
                gate.Release();
                // The gate is removed after each load, so a later miss creates a new semaphore
                // instead of keeping one per key forever.
                _loadGates.TryRemove(key, out _);
            }
        }
    }
}
