/*
 * Binds the generic polling loop to ReceiverService and adds no behaviour of its own.
 */
using Microsoft.Extensions.Logging;
using ALDENO.Timers.Abstractions;

namespace ALDENO.Core;

public class PollingService : PollingServiceBase<ReceiverService>
{
    public PollingService(IServiceProvider serviceProvider, ILogger<PollingService> logger, IReconnectNotifier reconnectNotifier) 
        : base(serviceProvider, logger, reconnectNotifier)
    {
    }
}
