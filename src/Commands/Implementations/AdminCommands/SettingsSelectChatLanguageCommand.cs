/*
 * Callback command that passes the callback query and player to ChatSettingsAction's chat-language
 * selection, after copying the command's culture onto the action first.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsSelectChatLanguageCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;

    public SettingsSelectChatLanguageCommand(ChatSettingsAction settingsSR)
    {
        this._settingsSR = settingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).SelectChatLanguageAsync(CallbackQuery, Player, cancellationToken);
    }
}
