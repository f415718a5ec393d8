/*
 * Drives the profile-linking dialog from text messages, not callbacks: each instance starts with
 * an empty RttfLinkCommandData, which LinkWithRTTFAsync receives together with the message and the
 * current player.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations.RTTF;

/// <summary>
/// Link to user's profile in RTTF.
/// </summary>
public class RttfDialogCommand : AbstractCommand
{
    private readonly ProfileSettingsAction _profileSettingsSR;

    public RttfDialogCommand(ProfileSettingsAction profileSettingsSR)
    {
        this._profileSettingsSR = profileSettingsSR;
        Model = new RttfLinkCommandData();
    }

    internal RttfLinkCommandData Model { get; set; }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_profileSettingsSR).LinkWithRTTFAsync(Message, Player, Model, cancellationToken);
    }
}
