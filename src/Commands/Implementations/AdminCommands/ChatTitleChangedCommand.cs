/*
 * Forwards a message that reports a chat title change to ChatTitleChangedAsync on the chat
 * settings action; no parsing or state lives here.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class ChatTitleChangedCommand : AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;
    
    public ChatTitleChangedCommand(ChatSettingsAction settingsSR)
    {
        _settingsSR = settingsSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR)
            .ChatTitleChangedAsync(Message, cancellationToken);
    }
}
