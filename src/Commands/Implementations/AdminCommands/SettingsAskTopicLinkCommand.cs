/*
 * Handles a settings callback by having the chat settings action ask for a chat topic link,
 * passing the callback query and the player after InitializeAction prepares the action.
 */
using System.Threading;
using System.Threading.Tasks;

using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands
{
    public class SettingsAskTopicLinkCommand(ChatSettingsAction _settingsSR) : AbstractCommand
    {
        private readonly ChatSettingsAction _settingsSR = _settingsSR;

        public override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            await InitializeAction(_settingsSR)
                .AskChatTopicLinkAsync(CallbackQuery, Player, cancellationToken);
        }
    }
}
