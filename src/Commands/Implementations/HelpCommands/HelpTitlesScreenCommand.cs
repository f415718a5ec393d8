/*
 * Shows the custom titles screen help through CustomTitlesScreen on the help action, then returns
 * a completed task without awaiting.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.HelpCommands;

public class HelpTitlesScreenCommand : AbstractCommand
{
    private readonly HelpAction _helpSR;
    
    public HelpTitlesScreenCommand(HelpAction helpSR)
    {
        _helpSR = helpSR;
    }
    
    public override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        InitializeAction(_helpSR).CustomTitlesScreen(Message, cancellationToken);
        return Task.CompletedTask;
    }
}
