namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Small state that does not belong in any table of its own: throttle state and the like.
/// </summary>
public interface IKeyValueStore
{
    /// <summary>
    /// Reads the value stored under a key, typed as the caller expects.
    /// </summary>
    Task<T> GetAsync<T>(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Overwrites the value stored under a key.
    /// </summary>
    Task SetAsync<T>(string key, T value, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lost updates are as much of a hazard as torn ones when several hosts write the same key.
    /// </summary>
    Task<T> UpdateAsync<T>(string key, Func<T, T> update, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a key.
    /// </summary>
    Task RemoveAsync(string key, CancellationToken cancellationToken = default);
}
