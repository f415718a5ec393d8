/*
 * Forwards a profile language selection callback, with the current player, to the profile settings
 * action's SelectProfileLanguageAsync; this class reads no callback data itself.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.RTTF;

/// <summary>
/// Select a local app language for the profile.
/// </summary>
public class SelectProfileLanguageCommand : AbstractCommand
{
    private readonly ProfileSettingsAction _profileSettingsSR;

    public SelectProfileLanguageCommand(ProfileSettingsAction profileSettingsSR)
    {
        _profileSettingsSR = profileSettingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_profileSettingsSR).SelectProfileLanguageAsync(CallbackQuery, Player, cancellationToken);
    }
}
