/*
 * Starts the tournament creation dialog: each instance owns a fresh TournamentCreateCommandData
 * passed with the message to DialogAsync, and the last chat message is logged only when removing
 * commands is not allowed.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations.Tournaments;

/// <summary>
/// Starts an interactive dialog to create a new tournament.
/// </summary>
public class TournamentDialogCommand : AbstractCommand
{
    private ITournamentCreateAction _createActionSR;

    public TournamentDialogCommand(ITournamentCreateAction _createActionSR)
    {
        this._createActionSR = _createActionSR;
        Model = new TournamentCreateCommandData();
    }

    internal TournamentCreateCommandData Model { get; set; }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_createActionSR).DialogAsync(Message, Model, cancellationToken);
        LogChatLastMessage = !Actions.ActionsBase.IsRemoveCommandAllowed();
    }
}
