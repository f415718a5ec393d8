/*
 * Routes a game-selection callback query in the discard flow to the discard action's
 * SelectGameAsync, with the player, after InitializeAction prepares the action; it uses the same
 * discard action type as the other discard commands.
 */
using System.Threading;
using System.Threading.Tasks;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

public class DiscardSelectGameCommand : AbstractCommand
{
    private readonly IDiscardAction _discardSR;

    public DiscardSelectGameCommand(IDiscardAction discardSR)
    {
        _discardSR = discardSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_discardSR).SelectGameAsync(CallbackQuery!, Player!, cancellationToken);
    }
}
