/*
 * Message command that has the revert action ask about a revert for the message and player. It
 * then sets last-message logging from ActionsBase.
 */
using ALDENO.Actions;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class RevertAskCommand: AbstractCommand
{
    private readonly IRevertAction _revertSR;

    public RevertAskCommand(IRevertAction revertSR)
    {
        this._revertSR = revertSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_revertSR).AskRevertAsync(Message, Player, cancellationToken);
        // Logging is off exactly when ActionsBase.IsRemoveCommandAllowed returns true, and it is
        // evaluated after the prompt completes.
        LogChatLastMessage = !ActionsBase.IsRemoveCommandAllowed();
    }
}
