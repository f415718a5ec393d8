/*
 * Cancels a pending authentication in response to a callback query: the injected login action is
 * prepared by InitializeAction, then asked to cancel with the callback query and token.
 */
using System.Threading;
using System.Threading.Tasks;
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

public class CancelAuthenticationCommand : AbstractCommand
{
    private LoginAction _loginSR;
    
    public CancelAuthenticationCommand(LoginAction _loginSR)
    {
        this._loginSR = _loginSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // CallbackQuery is null-forgiven, so a callback query must be present when this runs.
        await this.InitializeAction(_loginSR).CancelAuthenticationAsync(CallbackQuery!, cancellationToken);
    }
}
