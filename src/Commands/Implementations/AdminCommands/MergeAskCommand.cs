/*
 * Reads a /merge command with up to two numeric player ids and passes them to the merge action,
 * which asks for the merge. Last-message logging is turned off only after that call completes.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Extensions;

namespace ALDENO.Commands.Implementations.AdminCommands;
public class MergeAskCommand : AbstractCommand
{
    private readonly MergeAction _mergeSR;

    internal MergeCommandData Model { get; set; }

    private const string COMMAND_NAME = "/merge";

    public MergeAskCommand(MergeAction mergeSR)
    {
        _mergeSR = mergeSR;
        Model = new MergeCommandData();
    }

    internal override Task<AbstractCommand?> ParseMessageAsync()
    {
        Model.Command = Message.Text;
        // A message that is not /merge is still accepted, carrying only its raw text in
        // Model.Command.
        if (Message.GetCommandName(COMMAND_NAME) == null)
            return Task.FromResult<AbstractCommand?>(this);
        // Arguments start right after the first entity. For "/merge 12 34" the entity has offset 0
        // and length 6, which leaves " 12 34"; that splits into 12 and 34.
        var offset = Message.Entities![0].Offset + Message.Entities[0].Length;
        var passingParams = Message.Text![offset..]
            .Split(' ', StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries)!
            .ToArray();
        // A missing or non-numeric id leaves that player id as it was, and any words after the
        // second are ignored.
        if (passingParams.Length > 0 && int.TryParse(passingParams[0], out int playerId1))
            Model.PlayerId1 = playerId1;
        if (passingParams.Length > 1 && int.TryParse(passingParams[1], out int playerId2))
            Model.PlayerId2 = playerId2;
        return Task.FromResult<AbstractCommand?>(this);
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_mergeSR)
            .AskMergeAsync(Message, Player!, Model, cancellationToken);
        LogChatLastMessage = false;
    }
}
