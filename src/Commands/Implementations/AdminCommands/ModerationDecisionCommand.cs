/*
 * Handles a moderation decision callback by passing the callback query and player to the
 * moderation action, then turns off logging of the chat's last message.
 */
using System.Threading;
using System.Threading.Tasks;

using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands
{
    public class ModerationDecisionCommand(ModerationDecisionAction _action) : AbstractCommand
    {
        private readonly ModerationDecisionAction _action = _action;

        public override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            await InitializeAction(_action)
                .DecideAsync(CallbackQuery, Player, cancellationToken);

            // Set only after DecideAsync completes, so an exception there leaves the flag
            // unchanged.
            LogChatLastMessage = false;
        }
    }
}
