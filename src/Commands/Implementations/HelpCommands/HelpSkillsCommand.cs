/*
 * Shows skills help through Skills on the help action and returns a completed task without
 * awaiting anything.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.HelpCommands;

public class HelpSkillsCommand : AbstractCommand
{
    private readonly HelpAction _helpSR;
    
    public HelpSkillsCommand(HelpAction helpSR)
    {
        _helpSR = helpSR;
    }
    
    public override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        InitializeAction(_helpSR).Skills(Message, cancellationToken);
        return Task.CompletedTask;
    }
}
