/*
 * Shows the permissions screen help through PermissionsScreen on the help action, then returns an
 * already completed task without awaiting.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.HelpCommands;

public class HelpPermissionsScreenCommand : AbstractCommand
{
    private readonly HelpAction _helpSR;
    
    public HelpPermissionsScreenCommand(HelpAction helpSR)
    {
        _helpSR = helpSR;
    }
    
    public override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        InitializeAction(_helpSR)
            .PermissionsScreen(Message, cancellationToken);
        return Task.CompletedTask;
    }
}
