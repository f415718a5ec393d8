/*
 * Handles a settings callback that resets the chat topic by passing the callback query and player
 * to the chat settings action once InitializeAction has prepared it.
 */
using System.Threading;
using System.Threading.Tasks;

using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands
{
    public class SettingsResetTopicCommand(ChatSettingsAction _settingsSR) : AbstractCommand
    {
        private readonly ChatSettingsAction _settingsSR = _settingsSR;

        public override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            await InitializeAction(_settingsSR)
                .ResetChatTopicAsync(CallbackQuery, Player, cancellationToken);
        }
    }
}
