/*
 * Runs the RTTF city-born backfill through the unclassified action, passing it the triggering
 * message. The command parses nothing and keeps no state beyond the injected action.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class BackfillRttfCityBornCommand : AbstractCommand
{
    private readonly IUnclassifiedAction _unclassifiedSR;

    public BackfillRttfCityBornCommand(IUnclassifiedAction unclassified)
    {
        _unclassifiedSR = unclassified;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_unclassifiedSR)
            .BackfillRttfCityBornAsync(Message, cancellationToken);
    }
}
