/*
 * Callback command that has MergeAction toggle a field for the callback query and player, then
 * switches off last-message logging after the toggle completes.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class MergeToggleFieldCommand: AbstractCommand
{
    private readonly MergeAction _mergeSR;

    public MergeToggleFieldCommand(MergeAction mergeSR)
    {
        this._mergeSR = mergeSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_mergeSR).ToggleFieldAsync(CallbackQuery, Player, cancellationToken);
        LogChatLastMessage = false;
    }
}
