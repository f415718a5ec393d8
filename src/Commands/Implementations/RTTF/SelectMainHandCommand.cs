/*
 * Forwards a main hand selection callback, with the current player, to the profile settings
 * action's SelectMainHandAsync; this class reads no callback data itself.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.RTTF;

/// <summary>
/// Select the main hand for the player.
/// </summary>
public class SelectMainHandCommand : AbstractCommand
{
    private readonly ProfileSettingsAction _profileSettingsSR;

    public SelectMainHandCommand(ProfileSettingsAction profileSettingsSR)
    {
        _profileSettingsSR = profileSettingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_profileSettingsSR).SelectMainHandAsync(CallbackQuery, Player, cancellationToken);
    }
}
