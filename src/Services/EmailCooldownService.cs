/*
 * Throttles emails per purpose and recipient with an in-memory cache. A send is allowed only if at
 * least one minute has passed since the last allowed send for the same key, and allowing a send
 * records its time.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using ALDENO.Services.Abstractions;

namespace ALDENO.Services;

internal sealed class EmailCooldownService : IEmailCooldownService
{
    private const string CACHE_PREFIX = "EmailCooldown";
    public static readonly TimeSpan DefaultCooldown = TimeSpan.FromMinutes(1);
    private readonly Lock _gate = new Lock();
    private IMemoryCache _cache;
    private TimeProvider _timeProvider;

    public EmailCooldownService(IMemoryCache _cache, TimeProvider _timeProvider)
    {
        this._cache = _cache;
        this._timeProvider = _timeProvider;
    }

    public bool TryConsume(EmailPurpose purpose, string recipient)
    {
        // A null, empty or whitespace recipient throws before any key is built.
        ArgumentException.ThrowIfNullOrWhiteSpace(recipient);

        var key = CreateKey(purpose, recipient);

        var now = _timeProvider.GetUtcNow();

        using (_gate.EnterScope())
        {
            // The lock makes the check and the Set a single step, so two concurrent calls for one
            // key cannot both get true. Example: a send allowed at 10:00:00 makes a call at
            // 10:00:45 see 45s < 60s and get false; at 10:01:00 the gap is no longer below 60s, so
            // that call gets true and restarts the window.
            if (_cache.TryGetValue(key, out DateTimeOffset lastSentAt) &&
                now - lastSentAt < DefaultCooldown)
            {
                return false;
            }

            // The entry lives one minute beyond the cooldown; the timestamp comparison decides,
            // and expiry only drops stale entries.
            _cache.Set(
                key,
                now,
                DefaultCooldown + TimeSpan.FromMinutes(1));

            return true;
        }
    }

    private static string CreateKey(EmailPurpose purpose, string recipient)
    {
        // Trimming and invariant lower-casing make " Bob " and "bob" share one cooldown.
        return $"{CACHE_PREFIX}_{purpose}_{recipient.Trim().ToLowerInvariant()}";
    }
}
