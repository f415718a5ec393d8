/*
 * Routes '/tournament <sub> ...' messages to one of three tournament actions. ParseMessage splits
 * the text on spaces, stores the lowercased second word as SubCommand and fills only the model
 * that subcommand needs; ExecuteAsync switches on the same value, so ParseMessage must run first.
 * A missing or unknown subcommand, or info without a numeric id, ends in the help text.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;

namespace ALDENO.Commands.Implementations.Tournaments;

/// <summary>
/// Dispatcher for tournament sub-commands: create, info, start.
/// </summary>
public class TournamentCommand : AbstractCommand
{
    private ITournamentCreateAction _createActionSR;
    private ITournamentInfoAction _infoActionSR;
    private ITournamentStartAction _startActionSR;
    private const string COMMAND_NAME = "/tournament";

    public TournamentCommand(
        ITournamentCreateAction _createActionSR,
        ITournamentInfoAction _infoActionSR,
        ITournamentStartAction _startActionSR)
    {
        this._createActionSR = _createActionSR;
        this._infoActionSR = _infoActionSR;
        this._startActionSR = _startActionSR;
        CreateModel = new TournamentCreateCommandData();
        StartModel = new TournamentStartCommandData();
    }

    internal TournamentCreateCommandData CreateModel { get; set; }
    internal int? InfoTournamentId { get; set; }
    internal TournamentStartCommandData StartModel { get; set; }
    internal string SubCommand { get; set; }

    internal override AbstractCommand ParseMessage()
    {
        var text = Message.Text ?? string.Empty;
        var parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length < 2)
        {
            // No subcommand → return help
            return this;
        }

        // Lowercasing lets 'Create', 'INFO' or 'Start' match the case labels below; a word
        // matching none leaves every model empty.
        SubCommand = parts[1].ToLower();

        switch (SubCommand)
        {
            case "create":
                CreateModel.Command = text;
                if (parts.Length >= 3)
                {
                    // Everything after the subcommand becomes the name, rejoined with single
                    // spaces, so 'create Spring  Cup' gives 'Spring Cup'. Without a third word
                    // Name stays unset and the create action still runs.
                    CreateModel.Name = string.Join(' ', parts[2..]);
                }
                break;

            case "info":
                // A non-numeric id leaves InfoTournamentId null, and the guarded info case in
                // ExecuteAsync then falls through to help.
                if (parts.Length >= 3 && int.TryParse(parts[2], out var tid))
                {
                    InfoTournamentId = tid;
                }
                break;

            case "start":
                StartModel.Command = text;
                if (parts.Length >= 3 && int.TryParse(parts[2], out var startTid))
                {
                    StartModel.TournamentId = startTid;
                }
                // The tables count must fit a byte, 0 to 255, so '300' or 'x' leaves TablesCount
                // unset while the id may still be set. Example: 'start 7 4' gives tournament 7
                // with 4 tables.
                if (parts.Length >= 4 && byte.TryParse(parts[3], out var tablesCount))
                {
                    StartModel.TablesCount = tablesCount;
                }
                break;
        }

        return this;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        switch (SubCommand)
        {
            case "create":
                await this.InitializeAction(_createActionSR).CreateTournamentAsync(Message, CreateModel, cancellationToken);
                break;
            case "info" when InfoTournamentId.HasValue:
                await this.InitializeAction(_infoActionSR).ShowTournamentAsync(Message, InfoTournamentId.Value, cancellationToken);
                break;
            case "start":
                await this.InitializeAction(_startActionSR).StartTournamentAsync(Message, StartModel, cancellationToken);
                break;
            default:
                // Show help
                await BotClient.RespondInChat(Message, Helper.GetTranslation(_cultureInfo).Tournament_Command_Help, null, cancellationToken);
                break;
        }
    }
}
