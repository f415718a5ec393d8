/*
 * Handles a tournament confirmation button by pulling two integers from the callback data with
 * Helper.TryParseCallbackLink and passing them, with the callback query, to
 * HandleConfirmCallbackAsync.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Helpers;

namespace ALDENO.Commands.Implementations.Tournaments;

/// <summary>
/// Handles tournament confirm callback: /TournamentConfirm_{id}_{result}
/// </summary>
public class TournamentConfirmCommand : AbstractCommand
{
    private readonly ITournamentConfirmAction _confirmSR;

    public TournamentConfirmCommand(ITournamentConfirmAction confirmSR)
    {
        _confirmSR = confirmSR;
    }

    /// <summary>
    /// Callback data has the form TournamentConfirm_{tournamentId}_{participantId}.
    /// </summary>
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // Data that does not parse under the 'TournamentConfirm' prefix ends the command quietly,
        // without reaching the action.
        if (!Helper.TryParseCallbackLink<int>(CallbackQuery.Data, "TournamentConfirm", out var tournamentId, out var participantId))
        {
            return;
        }

        await this.InitializeAction(_confirmSR).HandleConfirmCallbackAsync(CallbackQuery, tournamentId, participantId, cancellationToken);
    }
}
