/*
 * Single asynchronous receive entry point, stopped through the cancellation token.
 */
namespace ALDENO.Core;

public interface IReceiverService
{
	Task ReceiveAsync(CancellationToken cancellationToken);
}
