/*
 * Explains why a win can lower a rating through WhyWinDecreasesRating on the help action, then
 * returns an already completed task.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;


namespace ALDENO.Commands.Implementations.HelpCommands;

public class HelpWinDecreasesRatingCommand : AbstractCommand
{
    private readonly HelpAction _helpSR;
        
    public HelpWinDecreasesRatingCommand(HelpAction helpSR)
    {
        _helpSR = helpSR;

    }
    public override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        InitializeAction(_helpSR).WhyWinDecreasesRating(Message, cancellationToken);
            
        return Task.CompletedTask;
    }
}
