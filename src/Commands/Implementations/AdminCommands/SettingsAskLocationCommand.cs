/*
 * Callback command that passes the callback query and player to ChatSettingsAction's location
 * prompt, after copying the command's culture onto the action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsAskLocationCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsAskLocationCommand(ChatSettingsAction _settingsSR)
    {
        this._settingsSR = _settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).AskChatLocationAsync(CallbackQuery, Player, cancellationToken);
    }
}
