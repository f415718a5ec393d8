/*
 * Answers a callback query by passing it and the current player to the profile settings action's
 * ShowProfileLanguagesAsync, with nothing parsed in this class beforehand.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.RTTF;

/// <summary>
/// Shows the available profile languages.
/// </summary>
public class ShowProfileLanguagesCommand : AbstractCommand
{
    private readonly ProfileSettingsAction _profileSettingsSR;

    public ShowProfileLanguagesCommand(ProfileSettingsAction profileSettingsSR)
    {
        _profileSettingsSR = profileSettingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_profileSettingsSR).ShowProfileLanguagesAsync(CallbackQuery, Player, cancellationToken);
    }
}
