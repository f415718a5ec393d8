/*
 * Parses a one-line score submission into TournamentSubmitCommandData and passes it with the
 * message to SubmitScoreAsync. ParseMessage never rejects input: parts it cannot read stay unset
 * on the model and execution goes ahead.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Commands.Parsers;

namespace ALDENO.Commands.Implementations.Tournaments;

/// <summary>
/// Quick submit command: /tsubmit &lt;match_id&gt; &lt;score1:score2&gt;
/// </summary>
public class TournamentSubmitCommand : AbstractCommand
{
    private ITournamentSubmitAction _submitActionSR;
    private const string COMMAND_NAME = "/tsubmit";

    public TournamentSubmitCommand(ITournamentSubmitAction _submitActionSR)
    {
        this._submitActionSR = _submitActionSR;
        Model = new TournamentSubmitCommandData();
    }

    internal TournamentSubmitCommandData Model { get; set; }

    internal override AbstractCommand ParseMessage()
    {
        var text = Message.Text ?? string.Empty;
        var parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        Model.Command = text;

        // Format: /tsubmit 5 3:1
        if (parts.Length >= 2)
        {
            var idStr = parts[1];
            // A non-numeric id, as in '/tsubmit x 3:1', leaves MatchId unset, yet the score is
            // still parsed from the third word.
            if (int.TryParse(idStr, out var matchId))
            {
                Model.MatchId = matchId;
            }
        }

        // False is passed where NewCommand passes BotSettings.OnlyIntScoreAllowed, so that setting
        // plays no part here.
        if (parts.Length >= 3 && ScoreParser.TryParseScoreValue(parts[2], false, out var s1, out var s2))
        {
            Model.Score1 = s1;
            Model.Score2 = s2;
        }

        return this;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_submitActionSR).SubmitScoreAsync(Message, Model, cancellationToken);
    }
}
