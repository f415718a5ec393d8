/*
 * Callback command that passes a game selection from the callback query and player to the revert
 * action's SelectGameAsync.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class RevertSelectGamesCommand: AbstractCommand
{
    private readonly IRevertAction _revertSR;

    public RevertSelectGamesCommand(IRevertAction revertSR)
    {
        this._revertSR = revertSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_revertSR).SelectGameAsync(CallbackQuery, Player, cancellationToken);
    }
}
