/*
 * Handles a ladder card callback by passing the callback query and player to the injected ladder
 * card action after InitializeAction has prepared it.
 */
using System.Threading.Tasks;
using System.Threading;

using ALDENO.Commands.Abstractions;
using ALDENO.Actions.Abstractions;

namespace ALDENO.Commands.Implementations.Tournaments
{
    public class LadderCardCommand(
        ILadderCardAction _action) : AbstractCommand
    {
        private ILadderCardAction _action = _action;

        public override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            await InitializeAction(_action)
                .HandleCallbackAsync(CallbackQuery, Player, cancellationToken);
        }
    }
}
