/*
 * Notify takes a CancellationToken, and ReadAllAsync yields CancellationTokens as an async stream
 * consumed with await foreach.
 */
namespace ALDENO.Timers.Abstractions
{
	using System.Collections.Generic;
	using System.Threading;

	public interface IReconnectNotifier
	{
		IAsyncEnumerable<CancellationToken> ReadAllAsync(
			CancellationToken cancellationToken);

		void Notify(CancellationToken cancellationToken);
	}
}
