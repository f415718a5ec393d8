/*
 * Starts the score submission dialog: each instance owns a fresh TournamentSubmitCommandData
 * passed with the message to DialogAsync, and the last chat message is logged only when removing
 * commands is not allowed.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations.Tournaments;

/// <summary>
/// Starts an interactive dialog to submit a tournament score.
/// </summary>
public class TournamentSubmitDialogCommand : AbstractCommand
{
    private ITournamentSubmitAction _submitActionSR;

    public TournamentSubmitDialogCommand(ITournamentSubmitAction _submitActionSR)
    {
        this._submitActionSR = _submitActionSR;
        Model = new TournamentSubmitCommandData();
    }

    internal TournamentSubmitCommandData Model { get; set; }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_submitActionSR).DialogAsync(Message, Model, cancellationToken);
        LogChatLastMessage = !Actions.ActionsBase.IsRemoveCommandAllowed();
    }
}
