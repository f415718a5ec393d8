/*
 * Callback command that passes the callback query and player to ChatSettingsAction's chat-list
 * display, after copying the command's culture onto the action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsShowChatListCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsShowChatListCommand(ChatSettingsAction settingsSR)
    {
        this._settingsSR = settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).ShowChatListAsync(CallbackQuery, Player, cancellationToken);
    }
}
