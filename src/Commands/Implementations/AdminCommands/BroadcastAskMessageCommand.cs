/*
 * Starts the broadcast flow. ParseMessage recognises /broadcast and records who sent it, then
 * ExecuteAsync hands the message, the player and that data to the broadcast action, which asks for
 * the text.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Extensions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class BroadcastAskMessageCommand : AbstractCommand
{
    private const string COMMAND_NAME = "/broadcast";

    private readonly BroadcastAction _broadcastSR;

    internal BroadcastCommandData Model { get; set; }

    public BroadcastAskMessageCommand(BroadcastAction broadcastSR)
    {
        _broadcastSR = broadcastSR;
        Model = new BroadcastCommandData();
    }

    internal override AbstractCommand? ParseMessage()
    {
        Model.Command = Message.GetCommandName(COMMAND_NAME);
        // A null name means the message is not /broadcast, so null is returned and the message is
        // rejected.
        if (Model.Command == null)
            return null;
        Model.InitiatorId = Message.From!.Id;
        return this;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_broadcastSR)
            .AskBroadcastMessageAsync(Message, Player!, Model, cancellationToken);
    }
}
