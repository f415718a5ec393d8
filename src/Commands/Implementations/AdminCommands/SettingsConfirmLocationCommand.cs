/*
 * Callback command that passes the callback query and player to ChatSettingsAction's location
 * confirmation, after copying the command's culture onto the action first.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsConfirmLocationCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsConfirmLocationCommand(ChatSettingsAction _settingsSR)
    {
        this._settingsSR = _settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).ConfirmChatLocationAsync(CallbackQuery, Player, cancellationToken);
    }
}
