using System.Threading.Channels;
using ALDENO.Timers.Abstractions;

namespace ALDENO.Timers.Core;

/// <summary>
/// Singleton notifier that passes reconnect events to consumers.
/// Each queued event is delivered to one reader.
/// </summary>
public sealed class ReconnectNotifier : IReconnectNotifier
{
    /// <summary>
    /// Unbounded, so Notify never blocks or drops; events queue until a reader takes them, and each
    /// one reaches only one reader.
    /// </summary>
    private readonly Channel<CancellationToken> _channel = Channel.CreateUnbounded<CancellationToken>(new UnboundedChannelOptions
    {
        SingleReader = false,
        SingleWriter = true
    });

    /// <summary>
    /// Continuously reads reconnect notifications.
    /// </summary>
    /// <param name="cancellationToken">Cancel this enumeration</param>
    /// <returns>Async enumerable of reconnect events</returns>
    public async IAsyncEnumerable<CancellationToken> ReadAllAsync(
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Several timers may read at once, so reconnect events are shared out among them rather
        // than broadcast.
        await foreach (var token in _channel.Reader.ReadAllAsync(cancellationToken))
            yield return token;
    }

    /// <summary>
    /// Notify subscribers that a reconnect event occurred
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for the operation</param>
    public void Notify(CancellationToken cancellationToken)
    {
        // TryWrite on an unbounded channel fails only after the writer is completed.
        _channel.Writer.TryWrite(cancellationToken);
    }
}
