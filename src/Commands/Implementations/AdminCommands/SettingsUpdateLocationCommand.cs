/*
 * Message command that sends the message, the player and a LocationCommandData model to
 * ChatSettingsAction's location update.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class SettingsUpdateLocationCommand: AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;
    internal LocationCommandData Model { get; set; }

    public SettingsUpdateLocationCommand(ChatSettingsAction _settingsSR)
    {
        this._settingsSR = _settingsSR;
        // The model starts empty. This class has no parse override, so the model is passed as
        // built unless something assigns it through the internal setter.
        this.Model = new LocationCommandData();
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_settingsSR).UpdateChatLocationAsync(Message, Player, Model, cancellationToken);
    }
}
