using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

/// <summary>
/// Asks the player to share their location to filter top players by location.
/// </summary>
public class TopAskLocationCommand : AbstractCommand
{
    private TopAction _topSR;

    public TopAskLocationCommand(TopAction _top)
    {
        this._topSR = _top;
    }

    /// <summary>
    /// The action replies to the Message and asks for a location; TopUpdateLocationCommand handles
    /// the reply.
    /// </summary>
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_topSR).AskPlayerLocationAsync(Message, Player, cancellationToken);
    }
}
