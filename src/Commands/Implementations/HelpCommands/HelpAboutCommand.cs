/*
 * Shows the Elo help through AboutElo on the help action. ExecuteAsync does not await that call
 * and returns an already completed task.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.HelpCommands;

public class HelpAboutCommand : AbstractCommand
{
    private readonly HelpAction _helpSR;
    
    public HelpAboutCommand(HelpAction helpSR)
    {
        _helpSR = helpSR;
    }
    
    public override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        InitializeAction(_helpSR)
            .AboutElo(Message, cancellationToken);
        return Task.CompletedTask;
    }
}
