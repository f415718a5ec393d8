/*
 * Callback command that passes the callback query and player to ChatSettingsAction's chat-admin
 * listing, after copying the command's culture onto the action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsShowChatAdminsCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsShowChatAdminsCommand(ChatSettingsAction settingsSR)
    {
        this._settingsSR = settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).ShowChatAdminsAsync(CallbackQuery, Player, cancellationToken);
    }
}
