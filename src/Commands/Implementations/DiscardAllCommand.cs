/*
 * Routes a discard-all callback query, together with the player, to the injected discard action
 * once InitializeAction has prepared it.
 */
using System.Threading;
using System.Threading.Tasks;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

public class DiscardAllCommand : AbstractCommand
{
    private readonly IDiscardAction _discardSR;

    public DiscardAllCommand(IDiscardAction discardSR)
    {
        _discardSR = discardSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_discardSR).DiscardAllAsync(CallbackQuery!, Player!, cancellationToken);
    }
}
