/*
 * Explains registration outside private messages through NoPmRegistrations on the help action,
 * then returns a completed task without awaiting.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.HelpCommands;

public class HelpNoPmRegistrationsCommand : AbstractCommand
{
    private readonly HelpAction _helpSR;
    
    public HelpNoPmRegistrationsCommand(HelpAction helpSR)
    {
        _helpSR = helpSR;
    }
    
    public override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        InitializeAction(_helpSR).NoPmRegistrations(Message, cancellationToken);
        return Task.CompletedTask;
    }
}
