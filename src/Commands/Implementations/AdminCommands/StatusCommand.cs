/*
 * Message command that has the unclassified action report system status for the incoming message,
 * with the command's culture applied first.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class StatusCommand: AbstractCommand
{
    private readonly IUnclassifiedAction _unclassifiedSR;

    public StatusCommand(IUnclassifiedAction unclassified)
    {
        this._unclassifiedSR = unclassified;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_unclassifiedSR).SystemStatusAsync(Message, cancellationToken);
    }
}
