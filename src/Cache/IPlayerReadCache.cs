namespace ALDENO.Cache;

/// <summary>
/// Read-through cache holding each value once for all connections, so a lookup that happens for
/// every message never reaches the database while the value is fresh.
/// </summary>
public interface IPlayerReadCache
{
    /// <summary>
    /// The loader runs only when the key holds no fresh value. Keys are shared across all
    /// connections.
    /// </summary>
    Task<T> GetOrLoadAsync<T>(string key, Func<Task<T>> loader);
}
