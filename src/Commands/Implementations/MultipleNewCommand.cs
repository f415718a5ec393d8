/*
 * Splits one message holding several new-game commands into slices, builds a command from each
 * slice through the command builder, and keeps the valid game models. ExecuteAsync passes the
 * valid models and the rejected slice texts together to the new-game action.
 */
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using ALDENO.Actions;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Extensions;

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ALDENO.Commands.Implementations;

public class MultipleNewCommand : AbstractCommand
{
    private INewGameAction? _newGameSR;

    private ICommandBuilder? _commandsFactory;

    public MultipleNewCommand(INewGameAction _newGameSR, ICommandBuilder _commandsFactory)
    {
        this._newGameSR = _newGameSR;
        this._commandsFactory = _commandsFactory;
    }

    internal async Task<(List<NewCommandData>, List<string>)> ParseCommandsAsync()
    {
        List<string> failedCommands = new();
        List<NewCommandData> result = new();

        if (Message.Entities is null || Message.Text is null || Message.Entities.Length == 0)
            return (result, failedCommands);

        var text = Message.Text;
        // The start and end of the text are always cut points; bot-command offsets and the
        // position after each newline are added. Example: "/new @a @b 3:1\n/new @c @d 2:0" gets
        // cuts 0, 15 and 29, giving two slices.
        var cuts = new SortedSet<int> { 0, text.Length };

        foreach (var e in Message.Entities)
        {
            if (e.Type == MessageEntityType.BotCommand)
                cuts.Add(e.Offset);
        }

        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '\n')
                cuts.Add(i + 1);
        }

        var orderedCuts = cuts.ToArray();

        for (int idx = 0; idx < orderedCuts.Length - 1; idx++)
        {
            int start = orderedCuts[idx];
            int end = orderedCuts[idx + 1];
            if (end <= start)
                continue;

            // Entities that start inside the slice are copied with offsets relative to the slice
            // start, so each slice reads as a standalone message.
            var localEntities = Message.Entities
                .Where(e => e.Offset >= start && e.Offset < end)
                .Select(e => new MessageEntity
                {
                    Type = e.Type,
                    User = e.User,
                    Language = e.Language,
                    Url = e.Url,
                    Length = e.Length,
                    Offset = e.Offset - start
                })
                .ToArray();

            // A slice with no entities, such as a plain text line, is dropped without being
            // reported as failed.
            if (localEntities.Length == 0)
                continue;

            var slice = text[start..end];

            // A slice whose first entity is not a bot command, or that has non-blank text before
            // that entity, is reported as failed in trimmed form.
            if (localEntities[0].Type != MessageEntityType.BotCommand || !string.IsNullOrWhiteSpace(slice[..localEntities[0].Offset]))
            {
                failedCommands.Add(slice.Trim());
                continue;
            }

            var sliceMessage = new Message
            {
                From = Message.From,
                Chat = Message.Chat,
                Text = slice,
                Entities = localEntities
            };

            var command = await _commandsFactory!.CreateCommandAsync(sliceMessage, Player, BotSettings) as NewCommand;

            // A slice is kept only if the builder returned a NewCommand whose model is full and
            // whose hands are not similar; otherwise its untrimmed text is reported.
            if (command is not null && command.Model.IsFull() && !command.Model.Hand1!.SimilarTo(command.Model.Hand2!))
            {
                result.Add(command.Model);
            }
            else
            {
                failedCommands.Add(slice);
            }
        }

        return (result, failedCommands);
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        var (commands, failedCommands) = await ParseCommandsAsync();

        // The injected action is cast to the concrete NewGameAction, so a different implementation
        // throws InvalidCastException here.
        await this.InitializeAction((NewGameAction?)_newGameSR).RegisterNewGamesAsync(Message, commands, failedCommands, cancellationToken);
    }
}
