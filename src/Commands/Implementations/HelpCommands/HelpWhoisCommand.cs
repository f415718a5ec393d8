/*
 * Shows whois help through WhoIs on the help action and returns a completed task without awaiting
 * anything.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.HelpCommands;

public class HelpWhoisCommand : AbstractCommand
{
    private readonly HelpAction _helpSR;
    
    public HelpWhoisCommand(HelpAction helpSR)
    {
        _helpSR = helpSR;
    }
    
    public override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        InitializeAction(_helpSR).WhoIs(Message, cancellationToken);
        return Task.CompletedTask;
    }
}
