using Microsoft.Extensions.Logging;

using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ALDENO.Actions
{
    /// <summary>
    /// Provides per-player synchronization for avatar update operations to prevent
    /// concurrent modifications while allowing updates for different players to proceed in parallel.
    /// </summary>
    public class AvatarUpdateCoordinator(ILogger<AvatarUpdateCoordinator> _logger)
    {
        /// <summary>
        /// One semaphore per player with a count of 1, so updates for different players run in
        /// parallel while a second update for the same player is refused rather than queued.
        /// </summary>
        private readonly ConcurrentDictionary<int, SemaphoreSlim> _playerSemaphores = new();

        private readonly object _semaphoresSync = new();

        /// <summary>
        /// Attempts to acquire an exclusive lock for avatar updates for the specified player.
        /// </summary>
        /// <param name="playerId">The ID of the player whose avatar will be updated.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A disposable lock object if successful, or null if the lock could not be acquired
        /// (another update is already in progress for this player).
        /// </returns>
        /// <remarks>
        /// The lock is automatically released when the returned object is disposed.
        /// Use the 'using' statement to ensure proper cleanup.
        /// </remarks>
        public async Task<IDisposable?> TryAcquireLockAsync(int playerId,
            CancellationToken cancellationToken)
        {
            SemaphoreSlim semaphore;
            Task<bool> acquireTask;
            lock (_semaphoresSync)
            {
                // Get or create semaphore for this player
                semaphore = _playerSemaphores.GetOrAdd(playerId, _ => new SemaphoreSlim(1, 1));

                // Try to acquire the lock without waiting
                acquireTask = semaphore.WaitAsync(0, cancellationToken);
            }

            var acquired = await acquireTask;

            // The zero timeout means a busy lock returns false at once; the caller gets null and
            // must skip the update instead of waiting.
            if (!acquired)
            {
                _logger.LogDebug("Update already in progress for PlayerId: {PlayerId}", playerId);
                return null;
            }

            _logger.LogDebug("Lock acquired for PlayerId: {PlayerId}", playerId);

            // Disposing the returned lock releases the semaphore first and then runs the cleanup,
            // so the cleanup sees the released count.
            return new AvatarUpdateLock(_logger, playerId, semaphore, () =>
            {
                CleanupSemaphore(playerId);
            });
        }

        /// <summary>
        /// Cleans up the semaphore for a player if no one is waiting.
        /// </summary>
        /// <param name="playerId">The player ID whose semaphore should be evaluated for cleanup.</param>
        private void CleanupSemaphore(int playerId)
        {
            // A semaphore whose count is back to 1 is removed; a later call for the same player
            // creates a fresh one through GetOrAdd.
            lock (_semaphoresSync)
            {
                if (_playerSemaphores.TryGetValue(playerId, out var semaphore))
                {
                    // Only remove if it's currently unlocked
                    if (semaphore.CurrentCount == 1)
                    {
                        _playerSemaphores.TryRemove(playerId, out _);
                        _logger.LogDebug("Cleaned up semaphore for PlayerId: {PlayerId}", playerId);
                    }
                }
            }
        }

        /// <summary>
        /// Represents an avatar update lock for a specific player.
        /// Automatically releases the lock when disposed.
        /// </summary>
        private class AvatarUpdateLock(
            ILogger _logger,
            int _playerId,
            SemaphoreSlim _semaphore,
            Action _cleanupAction) : IDisposable
        {
            private bool _disposed;

            public void Dispose()
            {
                // Dispose may run more than once; the flag keeps the semaphore from being released
                // twice, which would lift its count above the maximum of 1 and throw.
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _semaphore.Release();
                _logger.LogDebug("Lock released for PlayerId: {PlayerId}", _playerId);

                _cleanupAction();
            }
        }
    }
}
