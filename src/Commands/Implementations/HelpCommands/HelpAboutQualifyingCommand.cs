/*
 * Shows the qualifying explanation. It takes a translation from the help action and passes it back
 * into AboutQualifyingAsync together with the message, awaiting the result.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.HelpCommands;

public class HelpAboutQualifyingCommand : AbstractCommand
{
    private readonly HelpAction _helpSR;

    public HelpAboutQualifyingCommand(HelpAction helpSR)
    {
        _helpSR = helpSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        var action = InitializeAction(_helpSR);
        var translation = action.Translation();
        await action.AboutQualifyingAsync(Message, translation, cancellationToken);
    }
}
