/*
 * Opens the profile settings from a callback by passing the callback query and player to the
 * profile settings action. Here they are passed without the null-forgiving operator.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.RTTF;

public class ShowProfileSettingsCommand : AbstractCommand
{
    private readonly ProfileSettingsAction _profileSettingsSR;
    
    public ShowProfileSettingsCommand(ProfileSettingsAction profileSettingsSR)
    {
        _profileSettingsSR = profileSettingsSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_profileSettingsSR)
            .ShowPersonalSettingsFromCallbackAsync(CallbackQuery, Player, cancellationToken);
    }
}
