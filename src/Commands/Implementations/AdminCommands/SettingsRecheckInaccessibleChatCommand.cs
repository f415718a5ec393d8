/*
 * Callback command that passes the callback query and player to ChatSettingsAction's
 * inaccessible-chat recheck, after copying the command's culture onto the action first.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsRecheckInaccessibleChatCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsRecheckInaccessibleChatCommand(ChatSettingsAction settingsSR)
    {
        this._settingsSR = settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).RecheckInaccessibleChatAsync(CallbackQuery, Player, cancellationToken);
    }
}
