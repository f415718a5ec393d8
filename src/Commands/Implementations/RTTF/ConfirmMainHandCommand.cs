/*
 * Handles the button that confirms a main hand choice: the callback query and current player go
 * straight to the profile settings action's ConfirmMainHandAsync, with no parsing in this class.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.RTTF;

/// <summary>
/// Confirms the selected main hand.
/// </summary>
public class ConfirmMainHandCommand : AbstractCommand
{
    private readonly ProfileSettingsAction _profileSettingsSR;

    public ConfirmMainHandCommand(ProfileSettingsAction profileSettingsSR)
    {
        _profileSettingsSR = profileSettingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_profileSettingsSR).ConfirmMainHandAsync(CallbackQuery, Player, cancellationToken);
    }
}
