/*
 * Routes a callback query that discards the selected games to the discard action's
 * DiscardSelectedAsync, with the player, after InitializeAction prepares the action.
 */
using System.Threading;
using System.Threading.Tasks;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

public class DiscardCommand : AbstractCommand
{
    private readonly IDiscardAction _discardSR;

    public DiscardCommand(IDiscardAction discardSR)
    {
        _discardSR = discardSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_discardSR).DiscardSelectedAsync(CallbackQuery!, Player!, cancellationToken);
    }
}
