/*
 * Passes the message and current player to the history action's WhoisCommandAsync, then logs the
 * last chat message only when removing commands is not allowed.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

/// <summary>
/// Shows detailed information about players in the system.
/// </summary>
public class WhoIsCommand : AbstractCommand
{
    private readonly HistoryAction _historySR;

    public WhoIsCommand(HistoryAction historySR)
    {
        _historySR = historySR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_historySR).WhoisCommandAsync(Message, Player, cancellationToken);
        LogChatLastMessage = !Actions.ActionsBase.IsRemoveCommandAllowed();
    }
}
