/*
 * Callback command that has MergeAction merge for the callback query and player, under the
 * command's culture.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class MergeCommand: AbstractCommand
{
    private readonly MergeAction _mergeSR;

    public MergeCommand(MergeAction mergeSR)
    {
        this._mergeSR = mergeSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_mergeSR).MergeAsync(CallbackQuery, Player, cancellationToken);
        // This is cleared only after the merge completes, so a failed merge leaves logging on.
        LogChatLastMessage = false;
    }
}
