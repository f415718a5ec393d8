/*
 * Stores values as JSON strings under a name in the KeyValueStore table. Reads and deletes each
 * use their own short-lived context, while SetAsync goes through UpdateAsync, which reads the
 * entry, applies the caller's function and writes the result inside a transaction requested at
 * Serializable isolation, so the read-modify-write counts as one step.
 */
using System.Data;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders;

/// <summary>
/// MySQL-backed implementation of <see cref="IKeyValueStore"/>.
/// </summary>
internal class KeyValueStore : SqlServicesBase, IKeyValueStore
{
    /// <inheritdoc />
    public KeyValueStore(ILoggerFactory loggerFactory, string connectionString, TimeProvider timeProvider)
        : base(loggerFactory, connectionString, timeProvider)
    {
    }

    /// <inheritdoc />
    public async Task<T?> GetAsync<T>(string key, CancellationToken cancellationToken = default)
    {
        using TTRatingDB context = GetContext();

        // SingleOrDefaultAsync yields null when no row matches and throws if more than one does.
        string? value = await context.KeyValueStore.Where(e => e.Name == key)
            .Select(e => e.Value)
            .SingleOrDefaultAsync(cancellationToken);

        // A missing key returns default(T), so for an int key absence reads as 0.
        return value != null ? JsonSerializer.Deserialize<T>(value) : default;
    }

    /// <inheritdoc />
    public Task SetAsync<T>(string key, T value, CancellationToken cancellationToken = default)
        => UpdateAsync<T>(key, _ => value, cancellationToken);

    /// <inheritdoc />
    public async Task<T?> UpdateAsync<T>(string key, Func<T?, T> update, CancellationToken cancellationToken = default)
    {
        return await ExecuteInTransactionAsync(async context =>
        {
            KeyValueEntryModel? entry = await context.KeyValueStore.SingleOrDefaultAsync(e => e.Name == key, cancellationToken);
            T? current = entry != null ? JsonSerializer.Deserialize<T>(entry.Value) : default;

            T value = update(current);

            // When the update returns an equal value, nothing is written and UpdatedAt keeps its
            // old time; for a reference type without its own Equals, only the same instance counts
            // as equal.
            if (entry != null && EqualityComparer<T>.Default.Equals(current, value))
            {
                return value;
            }

            string serialized = JsonSerializer.Serialize(value);

            // A new key was read as default(T), and update received that value.
            if (entry == null)
            {
                context.KeyValueStore.Add(new KeyValueEntryModel { Name = key, Value = serialized, UpdatedAt = _now() });
            }
            else
            {
                entry.Value = serialized;
                entry.UpdatedAt = _now();
            }

            await context.SaveChangesAsync(cancellationToken);

            return value;
        }, IsolationLevel.Serializable, cancellationToken);
    }

    /// <inheritdoc />
    public async Task RemoveAsync(string key, CancellationToken cancellationToken = default)
    {
        using TTRatingDB context = GetContext();

        // A missing key deletes no rows and does not fail.
        await context.KeyValueStore.Where(e => e.Name == key).ExecuteDeleteAsync(cancellationToken);
    }
}
