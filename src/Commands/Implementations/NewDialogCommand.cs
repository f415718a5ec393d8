/*
 * Starts the dialog form of game registration: each instance gets a fresh NewCommandData, which
 * DialogAsync receives with the message.
 */
using ALDENO.Actions;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations;

/// <summary>
/// Starts an interactive dialog to register a new game.
/// </summary>
public class NewDialogCommand : AbstractCommand
{
    private INewGameAction _newGameSR;

    public NewDialogCommand(INewGameAction _newGameSR)
    {
        this._newGameSR = _newGameSR;
        Model = new NewCommandData();
    }

    internal NewCommandData Model { get; set; }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // The injected interface is cast to NewGameAction, so any other implementation throws
        // InvalidCastException here.
        await this.InitializeAction((NewGameAction)_newGameSR).DialogAsync(Message, Model, cancellationToken);
        LogChatLastMessage = !Actions.ActionsBase.IsRemoveCommandAllowed();
    }
}
