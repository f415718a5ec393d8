/*
 * Message command that asks the unclassified action to refresh commands for the incoming message.
 * Message must be set first, or its getter throws.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class RefreshCommandsCommand: AbstractCommand
{
    private readonly IUnclassifiedAction _unclassifiedSR;

    public RefreshCommandsCommand(IUnclassifiedAction unclassified)
    {
        this._unclassifiedSR = unclassified;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_unclassifiedSR).RefreshCommandsAsync(Message, cancellationToken);
    }
}
