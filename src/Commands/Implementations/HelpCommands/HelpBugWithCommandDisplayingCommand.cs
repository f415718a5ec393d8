/*
 * Shows help about a command display problem through BugWithCommandDisplaying on the help action,
 * then returns a completed task without awaiting.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.HelpCommands;

public class HelpBugWithCommandDisplayingCommand : AbstractCommand
{
    private readonly HelpAction _helpSR;
    
    public HelpBugWithCommandDisplayingCommand(HelpAction helpSR)
    {
        _helpSR = helpSR;
    }
    
    public override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        InitializeAction(_helpSR)
            .BugWithCommandDisplaying(Message, cancellationToken);
        return Task.CompletedTask;
    }
}
