/*
 * Routes the ladder card's inline buttons by the prefix of the callback data. Pick and back only
 * redraw the card through LadderCards, while the three outcome buttons call the tournament
 * service, collect its error and a success text, and then answer the callback. A refused outcome
 * redraws the card before the answer goes out. Data matching no prefix is logged, and the method
 * returns without answering.
 */
using Microsoft.Extensions.Logging;
using ALDENO.Actions.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using Telegram.Bot;
using Telegram.Bot.Types;
using ALDENO.Services;
using ALDENO.Tournaments;
using ALDENO.Types;

namespace ALDENO.Actions.Tournaments;

/// <summary>
/// Handles <c>LadderPick:{id}</c> / <c>LadderBack:{id}</c> / <c>LadderConfirm:{id}:{gameId}</c> /
/// <c>LadderReject:{id}:{gameId}</c> / <c>LadderConfirmAll:{id}</c>. Pick and back re-render the
/// edit-in-place card; the three outcome callbacks hand the game to
/// <see cref="ITournamentService"/> and refresh the same message when the service refuses, so the
/// card is never left showing a button that no longer works.
/// </summary>
public class LadderCardAction(
    ILogger<LadderCardAction> logger,
    ITelegramBotClient botClient,
    ITournamentService tournamentService,
    LadderCards ladderCards) : ActionsBase, ILadderCardAction
{
    public async Task HandleCallbackAsync(CallbackQuery callback, PlayerModel player, CancellationToken cancellationToken)
    {
        var data = callback.Data!;
        var translation = Translation();

        // Pick swaps the card to the picker inside the same message, using the pressed message's
        // id.
        if (Helper.TryParseCallbackLink(data, "LadderPick", out int tournamentId))
        {
            await ladderCards.ShowPickerAsync(tournamentId, player.Id, callback.Message!.MessageId, cancellationToken);
            await botClient.SafeAnswerCallbackQuery(logger, callback.Id, cancellationToken: cancellationToken);
            return;
        }

        if (Helper.TryParseCallbackLink(data, "LadderBack", out tournamentId))
        {
            await ladderCards.RefreshAsync(tournamentId, player.Id, cancellationToken);
            await botClient.SafeAnswerCallbackQuery(logger, callback.Id, cancellationToken: cancellationToken);
            return;
        }

        TournamentServiceError? error;
        string done;
        // ConfirmAll carries only the tournament id, unlike the two-id Confirm and Reject forms,
        // and is tried first.
        if (Helper.TryParseCallbackLink(data, "LadderConfirmAll", out tournamentId))
        {
            var confirm = await tournamentService.ConfirmAllLadderRecordsAsync(tournamentId, player.Id, cancellationToken);
            error = confirm.error;
            done = translation.Confirmation_accepted;
        }
        else if (Helper.TryParseCallbackLink(data, "LadderConfirm", out tournamentId, out int confirmGameId))
        {
            error = (await tournamentService.ConfirmLadderGameAsync(tournamentId, confirmGameId, player.Id, cancellationToken)).error;
            done = translation.Confirmation_accepted;
        }
        else if (Helper.TryParseCallbackLink(data, "LadderReject", out tournamentId, out int rejectGameId))
        {
            // Reject from the card always records NotPlayed as the reason.
            error = (await tournamentService.RejectLadderGameAsync(tournamentId, rejectGameId, player.Id, LadderRejectReason.NotPlayed, cancellationToken)).error;
            done = translation.Tournament_Ladder_Card_Rejected;
        }
        else
        {
            logger.LogWarning("Unexpected ladder card callback {Data}", data);
            return;
        }

        // Only a refusal redraws the card here, so it shows the game's current state.
        if (error is not null)
        {
            await ladderCards.RefreshAsync(tournamentId, player.Id, cancellationToken);
        }

        // Example: success gives the branch's done text, LadderGameNotPending gives the Decided
        // text, and any other error gives the Failed text.
        var message = error is null
            ? done
            : error == TournamentServiceError.LadderGameNotPending
                ? translation.Tournament_Ladder_Card_Decided
                : translation.Tournament_Ladder_Card_Failed;

        // The fourth argument is true only when the service refused.
        await botClient.SafeAnswerCallbackQuery(logger, callback.Id, message, error is not null, cancellationToken: cancellationToken);
    }
}
