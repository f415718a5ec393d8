/*
 * Callback command that passes the callback query and player to ChatSettingsAction's
 * inaccessible-chats display, after copying the command's culture onto the action first.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsShowInaccessibleChatsCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsShowInaccessibleChatsCommand(ChatSettingsAction settingsSR)
    {
        this._settingsSR = settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).ShowInaccessibleChatsAsync(CallbackQuery, Player, cancellationToken);
    }
}
