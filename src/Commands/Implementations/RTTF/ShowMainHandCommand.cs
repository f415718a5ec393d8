/*
 * Answers a callback query by passing it and the current player to the profile settings action's
 * ShowMainHandAsync, with nothing parsed in this class.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.RTTF;

/// <summary>
/// Shows the main hand selection for the player.
/// </summary>
public class ShowMainHandCommand : AbstractCommand
{
    private readonly ProfileSettingsAction _profileSettingsSR;

    public ShowMainHandCommand(ProfileSettingsAction profileSettingsSR)
    {
        _profileSettingsSR = profileSettingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_profileSettingsSR).ShowMainHandAsync(CallbackQuery, Player, cancellationToken);
    }
}
