/*
 * Turns ladder data into display text: translated labels for reject reasons and auto-confirm
 * settings, comma-joined set scores and signed numbers. LoadScoresAsync reads a player's ladder
 * games one at a time into LadderScore values seen from that player's side, ready for Scores to
 * format.
 */
namespace ALDENO.Tournaments;

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Extensions;
using ALDENO.Translations;
using ALDENO.Types;

internal static class LadderTexts
{
    public static string RejectReason(LadderRejectReason? reason, TranslationBase translation)
    {
        // A null or unlisted reason falls through to the NotPlayed text.
        return reason switch
        {
            LadderRejectReason.WrongScore => translation.Tournament_Ladder_RejectReason_WrongScore,
            LadderRejectReason.Duplicate => translation.Tournament_Ladder_RejectReason_Duplicate,
            _ => translation.Tournament_Ladder_RejectReason_NotPlayed
        };
    }

    public static string AutoConfirm(byte? autoConfirmDays, TranslationBase translation)
    {
        // Only 1 and 3 days have their own text; null, 0, 2 or any other value shows as off.
        return autoConfirmDays switch
        {
            1 => translation.Tournament_Ladder_AutoConfirm_1,
            3 => translation.Tournament_Ladder_AutoConfirm_3,
            _ => translation.Tournament_Ladder_AutoConfirm_Off
        };
    }

    public static string Scores(IEnumerable<LadderScore> scores)
    {
        // Example: scores (3,1) and (2,3) give "3:1, 2:3".
        return string.Join(", ", scores.Select(s => $"{s.Mine}:{s.Theirs}"));
    }

    public static async Task<(string OtherName, List<LadderScore> Scores)> LoadScoresAsync(ITournamentRepository repository, int playerId, IReadOnlyList<int> ladderGameIds, CancellationToken cancellationToken)
    {
        string otherName = null;
        var scores = new List<LadderScore>();
        foreach (var id in ladderGameIds)
        {
            var game = await repository.GetLadderGameAsync(id, cancellationToken);
            if (game == null)
            {
                continue;
            }

            // A game counts for the player if they recorded it or are its opponent; other games,
            // and ids with no game, are skipped.
            var mine = game.RecordedBy.PlayerId == playerId;
            if (!mine && game.Opponent.PlayerId != playerId)
            {
                continue;
            }

            // The other name comes from the first matching game and stays null if none match; sets
            // are swapped when the player is the opponent, so Mine always holds the player's sets.
            otherName ??= (mine ? game.Opponent : game.RecordedBy).Player.GetDisplayNameOrLogin();
            scores.Add(mine ? new LadderScore(game.SetsRecorder, game.SetsOpponent) : new LadderScore(game.SetsOpponent, game.SetsRecorder));
        }

        return (otherName, scores);
    }

    public static string Signed(int delta)
    {
        // Zero gets no sign: 5 gives "+5", 0 gives "0", -2 gives "-2".
        return delta > 0 ? $"+{delta}" : $"{delta}";
    }
}

internal sealed record LadderScore(int Mine, int Theirs);
