/*
 * Handles a tournament match confirmation callback by reading two int ids from the callback data
 * and handing them to the confirm action.
 */
using System.Threading;
using System.Threading.Tasks;

using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Helpers;

namespace ALDENO.Commands.Implementations.Tournaments
{
    public class TournamentMatchConfirmCommand(
        ITournamentMatchConfirmAction confirmSR) : AbstractCommand
    {
        private readonly ITournamentMatchConfirmAction _confirmSR = confirmSR;

        public override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // When the data does not parse under "TournamentMatchConfirm", the command returns
            // without calling the action.
            if (!Helper.TryParseCallbackLink<int>(CallbackQuery.Data, "TournamentMatchConfirm", out var tournamentId, out var matchId))
                return;

            // The ids come out parsed as tournament then match but are passed as match then
            // tournament.
            await InitializeAction(_confirmSR).HandleConfirmCallbackAsync(CallbackQuery, Player, matchId, tournamentId, cancellationToken);
        }
    }
}
