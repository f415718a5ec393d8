/*
 * Callback command that passes the callback query and player to ChatSettingsAction's top-interval
 * selection, after copying the command's culture onto the action first.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsSelectTopIntervalCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsSelectTopIntervalCommand(ChatSettingsAction settingsSR)
    {
        this._settingsSR = settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).SelectTopIntervalAsync(CallbackQuery, Player, cancellationToken);
    }
}
