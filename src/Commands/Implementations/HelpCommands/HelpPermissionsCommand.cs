/*
 * Shows permissions help through Permissions on the help action and returns a completed task
 * without awaiting anything.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.HelpCommands;

public class HelpPermissionsCommand : AbstractCommand
{
    private readonly HelpAction _helpSR;
    
    public HelpPermissionsCommand(HelpAction helpSR)
    {
        _helpSR = helpSR;
    }
    
    public override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        InitializeAction(_helpSR).Permissions(Message, cancellationToken);
        return Task.CompletedTask;
    }
}
