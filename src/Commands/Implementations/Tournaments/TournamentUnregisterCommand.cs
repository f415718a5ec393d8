/*
 * Handles a tournament unregister callback and, when execution fails, builds the answer text from
 * the tournament's current state.
 */
using System.Threading;
using System.Threading.Tasks;

using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Helpers;

namespace ALDENO.Commands.Implementations.Tournaments
{
    public class TournamentUnregisterCommand(
        ITournamentRegisterAction registerSR) : AbstractCommand
    {
        private readonly ITournamentRegisterAction _registerSR = registerSR;

        public override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // Callback data that does not parse ends the command silently.
            if (!Helper.TryParseCallbackLink(CallbackQuery.Data, "TournamentUnregister", out int tournamentId))
                return;

            await InitializeAction(_registerSR).HandleUnregisterCallbackAsync(CallbackQuery, Player, tournamentId, cancellationToken);
        }

        /// <summary>
        /// Parses the callback data again instead of sharing state with ExecuteAsync, returns null
        /// when parsing fails, and otherwise asks the action to describe the state with false as
        /// the flag.
        /// </summary>
        internal override async Task<string?> GetFailureAnswerAsync(CancellationToken cancellationToken)
        {
            if (!Helper.TryParseCallbackLink(CallbackQuery.Data, "TournamentUnregister", out int tournamentId))
                return null;

            return await InitializeAction(_registerSR).DescribeStateAfterFailureAsync(Player.Id, tournamentId, false, cancellationToken);
        }
    }
}
