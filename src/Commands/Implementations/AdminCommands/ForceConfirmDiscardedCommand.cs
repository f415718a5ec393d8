/*
 * Cancels a pending force confirmation from a callback, then turns off last-message logging. The
 * flag is set only after DiscardConfirmationAsync completes without throwing.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class ForceConfirmDiscardedCommand : AbstractCommand
{
    private readonly ForceConfirmAction _forceSR;
    
    public ForceConfirmDiscardedCommand(ForceConfirmAction forceSR)
    {
        _forceSR = forceSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_forceSR)
            .DiscardConfirmationAsync(CallbackQuery!, Player!, cancellationToken);
        LogChatLastMessage = false;
    }
}
