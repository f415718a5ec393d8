/*
 * Replies to a settings request using two actions: the personal settings view for the message's
 * player, then the chat list for that same player.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

/// <summary>
/// Shows the settings menu with Profile and Chat settings options.
/// </summary>
public class SettingsCommand : AbstractCommand
{
    private readonly ChatSettingsAction _chatSettingsSR;
    private readonly ProfileSettingsAction _profileSettingsSR;

    public SettingsCommand(ChatSettingsAction chatSettingsSR, ProfileSettingsAction profileSettingsSR)
    {
        _chatSettingsSR = chatSettingsSR;
        _profileSettingsSR = profileSettingsSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        var profileAction = this.InitializeAction(_profileSettingsSR);
        var chatAction = this.InitializeAction(_chatSettingsSR);

        // The calls are awaited in turn, so the chat list call starts only after the personal
        // settings call completes and never runs if that one throws.
        await profileAction.ShowPersonalSettingsAsync(Message, Player, cancellationToken);
        await chatAction.ShowChatListAsync(Player, cancellationToken);
    }
}
