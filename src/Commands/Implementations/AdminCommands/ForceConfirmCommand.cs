/*
 * Carries out a force confirmation from a callback query, then turns off last-message logging for
 * this command.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class ForceConfirmCommand : AbstractCommand
{
    private readonly ForceConfirmAction _forceSR;

    public ForceConfirmCommand(ForceConfirmAction forceSR)
    {
        _forceSR = forceSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
         await InitializeAction(_forceSR)
            .ForceConfirmAsync(CallbackQuery!, Player!, cancellationToken);
        // The flag is set after the await, so an exception from ForceConfirmAsync skips it.
        LogChatLastMessage = false;
    }
}
