/*
 * Takes a location message and passes it, with the player and a fresh LocationCommandData created
 * per instance, to the top action's UpdatePlayerLocationAsync; the model is not filled in this
 * class.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations;

/// <summary>
/// Updates the player's location based on their shared location message.
/// </summary>
public class TopUpdateLocationCommand : AbstractCommand
{
    private TopAction _topSR;

    public TopUpdateLocationCommand(TopAction _top)
    {
        this._topSR = _top;
        Model = new LocationCommandData();
    }

    internal LocationCommandData Model { get; set; }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_topSR).UpdatePlayerLocationAsync(Message, Player, Model, cancellationToken);
    }
}
