/*
 * Unlinks the player's RTTF profile from a callback through UnlinkRttfAsync on the profile
 * settings action; the command keeps no state of its own.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.RTTF;

public class UnlinkRttfCommand : AbstractCommand
{
    private readonly ProfileSettingsAction _profileSettingsSR;
    
    public UnlinkRttfCommand(ProfileSettingsAction profileSettingsSR)
    {
        _profileSettingsSR = profileSettingsSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_profileSettingsSR)
            .UnlinkRttfAsync(CallbackQuery, Player, cancellationToken);
    }
}
