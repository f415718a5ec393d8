/*
 * Message command that forwards the incoming message to the unclassified action's join-message
 * removal, after copying the command's culture onto the action.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class RemoveJoinMessageCommand: AbstractCommand
{
    private readonly IUnclassifiedAction _unclassifiedSR;

    public RemoveJoinMessageCommand(IUnclassifiedAction unclassifiedSR)
    {
        _unclassifiedSR = unclassifiedSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_unclassifiedSR).RemoveJoinMessageAsync(Message, cancellationToken);
    }
}
