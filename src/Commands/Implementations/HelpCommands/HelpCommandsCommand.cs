/*
 * Lists the bot's commands through Commands on the help action, then returns a completed task
 * instead of awaiting.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.HelpCommands;

public class HelpCommandsCommand : AbstractCommand
{
    private readonly HelpAction _helpSR;
    
    public HelpCommandsCommand(HelpAction helpSR)
    {
        _helpSR = helpSR;
    }
    
    public override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        InitializeAction(_helpSR).Commands(Message, cancellationToken);
        return Task.CompletedTask;
    }
}
