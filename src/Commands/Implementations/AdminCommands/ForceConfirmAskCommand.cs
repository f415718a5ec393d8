/*
 * Starts the force-confirm flow: it asks through the force-confirm action, passing the message and
 * player, then turns off last-message logging.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class ForceConfirmAskCommand : AbstractCommand
{
    private readonly ForceConfirmAction _forceSR;

    public ForceConfirmAskCommand(ForceConfirmAction forceSR)
    {
        _forceSR = forceSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_forceSR)
            .AskForceConfirmAsync(Message, Player!, cancellationToken);
        // The flag is cleared only after the action completes, so if the action throws, the flag
        // keeps its earlier value.
        LogChatLastMessage = false;
    }
}
