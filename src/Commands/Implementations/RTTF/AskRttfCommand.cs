using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.RTTF;

/// <summary>
/// Prompt to link player account with RTTF in profile settings.
/// </summary>
public class AskRttfCommand : AbstractCommand
{
    private readonly ProfileSettingsAction _profileSettingsSR;

    public AskRttfCommand(ProfileSettingsAction profileSettingsSR)
    {
        _profileSettingsSR = profileSettingsSR;
    }

    /// <summary>
    /// Triggered by a settings button, so the callback is passed in, not a message.
    /// </summary>
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_profileSettingsSR).AskLinkWithRTTFAsync(CallbackQuery, Player, cancellationToken);
    }
}
