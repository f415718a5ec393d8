/*
 * Passes a chat migration message to the chat settings action, which does the migration work; this
 * command only routes the message.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class ChatMigrationCommand : AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;
    
    public ChatMigrationCommand(ChatSettingsAction settingsSR)
    {
        _settingsSR = settingsSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR)
            .MigrateChatAsync(Message, cancellationToken);
    }
}
