using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.RTTF;

/// <summary>
/// Check if confirmation of ownership of the profile has been received.
/// </summary>
public class CheckRttfConfirmationCommand : AbstractCommand
{
    private readonly ProfileSettingsAction _profileSettingsSR;

    public CheckRttfConfirmationCommand(ProfileSettingsAction profileSettingsSR)
    {
        _profileSettingsSR = profileSettingsSR;
    }

    /// <summary>
    /// Checks the confirmation when the player presses the check button.
    /// </summary>
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_profileSettingsSR).CheckProfileConfirmationAsync(CallbackQuery, Player, cancellationToken);
    }
}
