/*
 * Callback command that passes the callback query and player to ChatSettingsAction's location
 * cancellation, after copying the command's culture onto the action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsCancelLocationCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsCancelLocationCommand(ChatSettingsAction _settingsSR)
    {
        this._settingsSR = _settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).CancelChatLocationAsync(CallbackQuery, Player, cancellationToken);
    }
}
