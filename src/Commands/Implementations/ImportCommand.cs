/*
 * Recognises an import command message, captures its link into an ImportCommandData model, then
 * hands the message, player and model to the import action. ParseMessage must run before
 * ExecuteAsync, because it fills the model the action receives.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Extensions;

namespace ALDENO.Commands.Implementations;

public class ImportCommand : AbstractCommand
{
    private ILogger<ImportCommand> _logger;
    
    private IImportAction _importSR;

    private const string COMMAND_NAME = "/import";

    public ImportCommand(ILogger<ImportCommand> _logger, IImportAction _importSR)
    {
        this._logger = _logger;
        this._importSR = _importSR;
        Model = new();
    }

    internal ImportCommandData Model { get; set; }

    /// <summary>
    /// Returns this whenever the text is the import command, even without a usable link; Uri then
    /// stays null and IsFull reports false. Any other command gives null.
    /// </summary>
    internal override AbstractCommand? ParseMessage()
    {
        // Player and its Telegram user id must both be set, or this line throws.
        Model.InitiatorId = Player!.TelegramUserId!.Value;
        Model.Command = Message.Text;
        if (Message.GetCommandName(COMMAND_NAME, null) != null)
        {
            if (Message.Entities!.Length >= 2)
            {
                // Only a URL-type second entity is read; plain text after the command leaves Uri
                // unset.
                if (Message.Entities[1].Type == Telegram.Bot.Types.Enums.MessageEntityType.Url)
                {
                    if (!Model.TrySetUri(Message.EntityValues!.ElementAt(1)))
                    {
                        _logger.LogWarning($"Unexpected /import format: {Message.Text}");
                    }
                }
            }

            return this;
        }

        return null;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_importSR).ImportTournamentAsync(Message, Player!, Model, cancellationToken);
    }
}
