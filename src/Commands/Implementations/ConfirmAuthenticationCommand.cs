/*
 * Confirms an authentication from a callback query: the injected login action is prepared with
 * InitializeAction, then given the callback query, the current player and the token.
 */
using System.Threading;
using System.Threading.Tasks;
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

public class ConfirmAuthenticationCommand : AbstractCommand
{
    private LoginAction _loginSR;
    
    public ConfirmAuthenticationCommand(LoginAction _loginSR)
    {
        this._loginSR = _loginSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_loginSR).ConfirmAuthenticationAsync(CallbackQuery!, Player!, cancellationToken);
    }
}
