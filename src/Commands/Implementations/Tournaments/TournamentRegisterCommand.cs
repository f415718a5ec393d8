/*
 * Handles a tournament registration button: one integer id is read from the callback data and
 * passed, with the callback query, to HandleRegisterCallbackAsync.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Helpers;

namespace ALDENO.Commands.Implementations.Tournaments;

/// <summary>
/// Handles tournament registration callback: /TournamentRegister_{id}
/// </summary>
public class TournamentRegisterCommand : AbstractCommand
{
    private readonly ITournamentRegisterAction _registerSR;

    public TournamentRegisterCommand(ITournamentRegisterAction registerSR)
    {
        _registerSR = registerSR;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // Unparsable data ends the command quietly, so the action is never called.
        if (!Helper.TryParseCallbackLink<int>(CallbackQuery.Data, "TournamentRegister", out var tournamentId))
        {
            return;
        }

        await this.InitializeAction(_registerSR).HandleRegisterCallbackAsync(CallbackQuery, tournamentId, cancellationToken);
    }
}
