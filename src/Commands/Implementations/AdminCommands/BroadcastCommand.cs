/*
 * Runs on a callback query and passes the query and player to BroadcastAsync on the broadcast
 * action; nothing is parsed or stored here.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

/// <summary>
/// Responds for message broadcasting to all known chats.
/// </summary>
public class BroadcastCommand : AbstractCommand
{
    private readonly BroadcastAction _broadcastSR;

    public BroadcastCommand(BroadcastAction broadcastSR)
    {
        _broadcastSR = broadcastSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_broadcastSR)
            .BroadcastAsync(CallbackQuery!, Player!, cancellationToken);
    }
}
