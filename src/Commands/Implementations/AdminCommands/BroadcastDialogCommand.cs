/*
 * Continues the broadcast dialog from a message by passing the message, a broadcast data model and
 * the player to the broadcast action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class BroadcastDialogCommand : AbstractCommand
{
    private readonly BroadcastAction _broadcastSR;

    internal BroadcastCommandData Model { get; set; }

    public BroadcastDialogCommand(BroadcastAction broadcastSR)
    {
        _broadcastSR = broadcastSR;
        // This class never fills Model, so the action gets default values unless other code
        // replaces Model through its internal setter.
        Model = new BroadcastCommandData();
    }
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_broadcastSR)
            .BroadcastDialogAsync(Message!, Model, Player!, cancellationToken);
    }
}
