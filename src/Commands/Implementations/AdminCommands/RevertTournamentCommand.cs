/*
 * Callback command that has the revert action revert an external tournament for the callback query
 * and player, under the command's culture.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class RevertTournamentCommand: AbstractCommand
{
    private readonly IRevertAction _revertSR;

    public RevertTournamentCommand(IRevertAction revertSR)
    {
        this._revertSR = revertSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_revertSR).RevertExternalTournamentAsync(CallbackQuery, Player, cancellationToken);
    }
}
