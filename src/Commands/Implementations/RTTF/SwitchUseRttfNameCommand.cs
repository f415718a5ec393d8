/*
 * Switches whether the player's RTTF name is used, passing the callback query and player to
 * SwitchUseRttfNameAsync on the profile settings action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.RTTF;

public class SwitchUseRttfNameCommand : AbstractCommand
{
    private readonly ProfileSettingsAction _profileSettingsSR;
    
    public SwitchUseRttfNameCommand(ProfileSettingsAction profileSettingsSR)
    {
        _profileSettingsSR = profileSettingsSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_profileSettingsSR)
            .SwitchUseRttfNameAsync(CallbackQuery, Player, cancellationToken);
    }
}
