/*
 * Callback command that has the revert action revert the selected games for the callback query and
 * player, under the command's culture.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class RevertGamesCommand: AbstractCommand
{
    private readonly IRevertAction _revertSR;

    public RevertGamesCommand(IRevertAction revertSR)
    {
        this._revertSR = revertSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_revertSR).RevertSelectedAsync(CallbackQuery, Player, cancellationToken);
    }
}
