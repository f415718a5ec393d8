/*
 * Callback command that runs MergeAction's discard step for the callback query and player.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class MergeDiscardedCommand: AbstractCommand
{
    private readonly MergeAction _mergeSR;

    public MergeDiscardedCommand(MergeAction mergeSR)
    {
        this._mergeSR = mergeSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_mergeSR).DiscardMergeAsync(CallbackQuery, Player, cancellationToken);
        // This is set after the awaited call, so an exception leaves the default of true.
        LogChatLastMessage = false;
    }
}
