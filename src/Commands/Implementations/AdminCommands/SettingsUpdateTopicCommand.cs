/*
 * Handles a text message that updates the chat topic, passing the message, the player and a topic
 * data model to the chat settings action.
 */
using System.Threading;
using System.Threading.Tasks;

using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations.AdminCommands
{
    public class SettingsUpdateTopicCommand : AbstractCommand
    {
        private ChatSettingsAction _settingsSR;
        internal TopicCommandData Model { get; set; }
        public SettingsUpdateTopicCommand(ChatSettingsAction _settingsSR)
        {
            this._settingsSR = _settingsSR;
            // Model starts as an empty instance, so ExecuteAsync never passes null; its ChatId
            // stays unset until something assigns it.
            Model = new();
        }

        public override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            await InitializeAction(_settingsSR)
                .UpdateChatTopicAsync(Message, Player, Model, cancellationToken);
        }
    }
}
