/*
 * Callback command that passes the callback query and player to ChatSettingsAction's chat-settings
 * display, after copying the command's culture onto the action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsShowChatSettingsCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsShowChatSettingsCommand(ChatSettingsAction settingsSR)
    {
        this._settingsSR = settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).ShowChatSettingsAsync(CallbackQuery, Player, cancellationToken);
    }
}
