/*
 * Starts the tournament start dialog: each instance owns a fresh TournamentStartCommandData passed
 * with the message to DialogAsync, and the last chat message is logged only when removing commands
 * is not allowed.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations.Tournaments;

/// <summary>
/// Starts an interactive dialog to start a tournament.
/// </summary>
public class TournamentStartDialogCommand : AbstractCommand
{
    private ITournamentStartAction _startActionSR;

    public TournamentStartDialogCommand(ITournamentStartAction _startActionSR)
    {
        this._startActionSR = _startActionSR;
        Model = new TournamentStartCommandData();
    }

    internal TournamentStartCommandData Model { get; set; }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_startActionSR).DialogAsync(Message, Model, cancellationToken);
        LogChatLastMessage = !Actions.ActionsBase.IsRemoveCommandAllowed();
    }
}
