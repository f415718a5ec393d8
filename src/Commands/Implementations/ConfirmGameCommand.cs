/*
 * Confirms one game from a callback query: the confirm action is prepared with InitializeAction,
 * then receives the callback query, the player and the token.
 */
using System.Threading;
using System.Threading.Tasks;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

public class ConfirmGameCommand : AbstractCommand
{
    private readonly IConfirmAction _confirmSR;

    public ConfirmGameCommand(IConfirmAction confirmSR)
    {
        _confirmSR = confirmSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_confirmSR).ConfirmGameAsync(CallbackQuery!, Player!, cancellationToken);
    }
}
