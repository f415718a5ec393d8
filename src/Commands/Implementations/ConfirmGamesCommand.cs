/*
 * Confirms games in bulk from a callback query; after InitializeAction prepares the confirm
 * action, it receives only the callback query and token, with no player.
 */
using System.Threading;
using System.Threading.Tasks;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

public class ConfirmGamesCommand : AbstractCommand
{
    private readonly IConfirmAction _confirmSR;

    public ConfirmGamesCommand(IConfirmAction confirmSR)
    {
        _confirmSR = confirmSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_confirmSR).ConfirmGamesAsync(CallbackQuery!, cancellationToken);
    }
}
