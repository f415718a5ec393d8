/*
 * Callback command that runs the revert action's revert-all step for the callback query and
 * player. Both must be supplied through With* calls beforehand.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class RevertAllCommand: AbstractCommand
{
    private readonly IRevertAction _revertSR;

    public RevertAllCommand(IRevertAction revertSR)
    {
        this._revertSR = revertSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_revertSR).RevertAllAsync(CallbackQuery, Player, cancellationToken);
    }
}
