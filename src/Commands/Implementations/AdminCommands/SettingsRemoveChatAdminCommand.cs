/*
 * Callback command that passes the callback query and player to ChatSettingsAction's chat-admin
 * removal, after copying the command's culture onto the action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsRemoveChatAdminCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsRemoveChatAdminCommand(ChatSettingsAction settingsSR)
    {
        this._settingsSR = settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).RemoveChatAdminAsync(CallbackQuery, Player, cancellationToken);
    }
}
