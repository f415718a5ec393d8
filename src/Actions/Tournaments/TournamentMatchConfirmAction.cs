using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using ALDENO.Actions.Abstractions;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Tournaments;

namespace ALDENO.Actions.Tournaments;

/// <summary>
/// Handles the "Confirm score" inline button on a tournament game card. The opponent pressing it
/// finalises the game. Acknowledged through the callback itself so the client spinner clears; any
/// refusal is also sent as a personal message.
/// </summary>
public class TournamentMatchConfirmAction(
    ILogger<TournamentMatchConfirmAction> logger,
    IDbService database,
    BotSettings botSettings,
    ITelegramBotClient botClient,
    ITournamentService tournamentService)
    : ActionsBase(logger, database, botSettings), ITournamentMatchConfirmAction
{
    /// <summary>
    /// Inline-button callback for confirming another player's result.
    /// </summary>
    public const string CONFIRM = "TournamentMatchConfirm";

    /// <summary>
    /// The opponent's confirm button. The callback is answered first, and only a refusal produces a
    /// further message.
    /// </summary>
    public async Task HandleConfirmCallbackAsync(
        CallbackQuery callback,
        PlayerModel player,
        int matchId,
        int tournamentId,
        CancellationToken cancellationToken)
    {
        var translation = Translation();

        // The callback is answered before the service call, so the spinner clears even while
        // confirmation runs. The answer therefore cannot carry the outcome.
        await botClient.SafeAnswerCallbackQuery(
            logger,
            callback.Id,
            translation.Tournament_Match_Confirm_Processing,
            false,
            cancellationToken: cancellationToken);

        var confirm = await tournamentService.ConfirmScoreAsync(matchId, tournamentId, player.Id, false, cancellationToken);
        // Success sends nothing more; the service call is the whole effect.
        if (confirm.error is null)
        {
            return;
        }

        // A missing permission and confirming one's own score share one text. Any error not listed
        // gets the generic failure text.
        var reason = confirm.error switch
        {
            TournamentServiceError.MatchNotWaitingConfirmation => translation.Tournament_Match_Confirm_Already,
            TournamentServiceError.MatchNotFound => translation.Tournament_Match_Confirm_NotFound,
            TournamentServiceError.Forbidden or TournamentServiceError.CannotConfirmOwnScore => translation.Tournament_Match_Confirm_Forbidden,
            _ => translation.Tournament_Match_Confirm_Failed,
        };

        // The refusal goes to the chat of the user who pressed the button, because the callback
        // answer was already spent.
        await botClient.SafeRespondPersonalMessage(
            logger,
            _database,
            callback.From.Id,
            reason,
            cancellationToken);
    }
}
