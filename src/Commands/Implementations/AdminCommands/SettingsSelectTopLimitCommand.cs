/*
 * Callback command that passes the callback query and player to ChatSettingsAction's top-limit
 * selection, after copying the command's culture onto the action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsSelectTopLimitCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsSelectTopLimitCommand(ChatSettingsAction settingsSR)
    {
        this._settingsSR = settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).SelectTopLimitAsync(CallbackQuery, Player, cancellationToken);
    }
}
