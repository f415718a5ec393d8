/*
 * Callback command that passes the callback query and player to ChatSettingsAction's language
 * listing, after copying the command's culture onto the action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsShowLanguagesCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsShowLanguagesCommand(ChatSettingsAction settingsSR)
    {
        this._settingsSR = settingsSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).ShowLanguagesAsync(CallbackQuery, Player, cancellationToken);
    }
}
