/*
 * Parses an /import admin message into RatingImportCommandData (owner, mentioned player, new
 * rating, new games and comment), then passes it to the unclassified action's ImportRatingAsync.
 * Parsing returns null only when the command name does not match. Missing or unparseable player
 * arguments are logged, and the command is still returned with those fields left unset.
 */
using Microsoft.Extensions.Logging;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Commands.Parsers;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Extensions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class RatingImportCommand(
    ILogger<RatingImportCommand> logger,
    IDbService database,
    IPlayerEntityParser playerEntityParser,
    IUnclassifiedAction unclassified) : AbstractCommand
{
    private const string COMMAND_NAME = "/import";
    internal RatingImportCommandData Model { get; set; } = new RatingImportCommandData();

    internal override async Task<AbstractCommand?> ParseMessageAsync()
    {
        Model.Command = Message.Text;

        // Check command format
        if (Message.GetCommandName(COMMAND_NAME) == null) return null;

        // Get player info
        Model.Owner = await Message.From.GetOrCreatePlayerAsync(database, Message.Chat.Id);

        // Get mentioned player
        if (Message.Entities == null || Message.Entities.Length == 1)
        {
            // Reached when there are no entities or only the command entity itself. Owner is set,
            // but Player, rating and games keep their defaults.
            logger.LogInformation("Wrong parameters.");

            return this;
        }

        if (Message.Entities.Length >= 2)
        {
            // Entity index 1 is the first entity after the command and is expected to mention the
            // target player.
            var parsedPlayer = await playerEntityParser.ParsePlayerAsync(Message, 1);
            if (parsedPlayer != null)
            {
                Model.Player = parsedPlayer;
            }
            else
            {
                logger.LogInformation("Unable to parse player entity.");

                return this;
            }
        }

        // Check new params
        var newParams = Message.Text!
            .Substring(Message.Entities![1].Offset + Message.Entities[1].Length)
            .Split(' ')
            .Where(s => !string.IsNullOrEmpty(s))
            .ToArray()
            ;

        // The arguments are the text after entity 1, split on spaces with blanks dropped. For
        // example, "/import @player 1500 20 late fix" gives ["1500", "20", "late", "fix"]. A
        // non-numeric first token leaves RatingNew unset.
        if (newParams.Length >= 1 && int.TryParse(newParams[0], out var ratingNew))
        {
            Model.RatingNew = ratingNew;
        }

        if (newParams.Length >= 2 && int.TryParse(newParams[1], out var gamesNew))
        {
            Model.GamesNew = gamesNew;
        }

        if (newParams.Length >= 3)
        {
            // Rejoins the tokens with single spaces and skips the first two tokens plus their two
            // separators. For example, "1500 20 late fix" minus 4+2+2 = 8 characters gives "late
            // fix".
            Model.Comment = string.Join(" ", newParams)
                .Substring(newParams[0].Length + newParams[1].Length + 2);
        }

        return this;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(unclassified).ImportRatingAsync(Message, Model, cancellationToken);
    }
}
