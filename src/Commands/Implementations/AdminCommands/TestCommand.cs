/*
 * Message command that forwards the incoming message to the unclassified action's TestAsync, after
 * copying the command's culture onto the action.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class TestCommand : AbstractCommand
{
    private readonly IUnclassifiedAction _unclassifiedSR;

    public TestCommand(IUnclassifiedAction unclassified)
    {
        this._unclassifiedSR = unclassified;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_unclassifiedSR).TestAsync(Message, cancellationToken);
    }
}
