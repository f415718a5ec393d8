/*
 * Reacts to a change in the bot's membership of a chat by passing the service message to
 * OnBotMemberChangedAsync on the chat settings action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class ChatMembershipCommand : AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;
    
    public ChatMembershipCommand(ChatSettingsAction settingsSR)
    {
        _settingsSR = settingsSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR)
            .OnBotMemberChangedAsync(Message, cancellationToken);
    }
}
