/*
 * Message command that calls the unclassified action's rating recalculation for the incoming
 * message, after copying the command's culture onto the action.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class RecalculateRatingCommand : AbstractCommand
{
    private readonly IUnclassifiedAction _unclassifiedSR;

    public RecalculateRatingCommand(IUnclassifiedAction unclassified)
    {
        this._unclassifiedSR = unclassified;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_unclassifiedSR).RecalculateRatingAsync(Message, cancellationToken);
    }
}
