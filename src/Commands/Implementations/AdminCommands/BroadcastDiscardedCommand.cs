/*
 * Discards a pending broadcast from a callback, passing the callback query and player to
 * DiscardConfirmationAsync on the broadcast action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class BroadcastDiscardedCommand : AbstractCommand
{
    private readonly BroadcastAction _broadcastSR;
    
    public BroadcastDiscardedCommand(BroadcastAction broadcastSR)
    {
        _broadcastSR = broadcastSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_broadcastSR)
            .DiscardConfirmationAsync(CallbackQuery!, Player!, cancellationToken);
    }
}
