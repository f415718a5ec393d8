/*
 * Message command that calls the unclassified action's RemoveKeyboard for the incoming message. It
 * then returns an already-completed task without awaiting anything.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class RemoveKeyboardCommand: AbstractCommand
{
    private readonly IUnclassifiedAction _unclassifiedSR;

    public RemoveKeyboardCommand(IUnclassifiedAction unclassifiedAction)
    {
        this._unclassifiedSR = unclassifiedAction;
    }
    
    public override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        InitializeAction(_unclassifiedSR).RemoveKeyboard(Message, cancellationToken);
        return Task.CompletedTask;
    }
}
