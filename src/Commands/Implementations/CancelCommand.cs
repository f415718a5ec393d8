/*
 * Cancels the user's current dialog by passing the message, player and token straight to the
 * injected action; unlike its sibling commands, it does not pass the action through
 * InitializeAction first.
 */
using System.Threading;
using System.Threading.Tasks;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

public class CancelCommand : AbstractCommand
{
    private readonly IUnclassifiedAction _unclassifiedSR;

    public CancelCommand(IUnclassifiedAction unclassifiedSR)
    {
        _unclassifiedSR = unclassifiedSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await _unclassifiedSR.CancelCurrentDialogAsync(Message, Player, cancellationToken);
    }
}
