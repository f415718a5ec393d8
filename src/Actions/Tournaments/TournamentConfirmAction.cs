/*
 * Handles a tournament confirm button press. The presser is resolved to a player record, the
 * tournament service is asked to confirm the given participant on that player's behalf, and the
 * outcome is turned into one translated text. That text is either the error reason or a success
 * line with the tournament name, and it is sent back as the callback's answer.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.Tournaments;

namespace ALDENO.Actions.Tournaments;

public class TournamentConfirmAction : ActionsBase, ITournamentConfirmAction
{
    private readonly ILogger<TournamentConfirmAction> _logger;
    private readonly ITelegramBotClient _botClient;
    private readonly ITournamentService _tournamentService;

    /// <summary>
    /// Public key that names this action's callback.
    /// </summary>
    public const string CONFIRM = "TournamentConfirm";

    public TournamentConfirmAction(
        ILogger<TournamentConfirmAction> _logger,
        IDbService database,
        ITelegramBotClient _botClient,
        BotSettings botSettings,
        ITournamentService _tournamentService)
        : base(_logger, database, botSettings)
    {
        this._logger = _logger;
        this._botClient = _botClient;
        this._tournamentService = _tournamentService;
    }

    public async Task HandleConfirmCallbackAsync(CallbackQuery callback, int tournamentId, int participantId, CancellationToken cancellationToken)
    {
        // Callback.Message may be null, in which case a null chat id is passed along to the player
        // lookup.
        var player = await callback.From.GetOrCreatePlayerAsync(_database, callback.Message?.Chat.Id, cancellationToken);
        var (participant, error) = await _tournamentService.ConfirmParticipationAsync(tournamentId, participantId, player.Id, false, cancellationToken);
        var translation = Translation();
        string text;
        if (error.HasValue)
        {
            // Both lookup failures share one not-found text. Any error without its own case falls
            // to the generic failure text.
            text = error.Value switch
            {
                TournamentServiceError.TournamentNotFound or TournamentServiceError.ParticipantNotFound => translation.Tournament_Confirm_NotFound,
                TournamentServiceError.InvalidStatus => translation.Tournament_Confirm_InvalidStatus,
                TournamentServiceError.AlreadyConfirmed => translation.Tournament_Confirm_Already,
                _ => translation.Tournament_Confirm_Failed
            };
        }
        else
        {
            // A success without a loaded tournament still formats, with an empty string as the
            // name.
            text = string.Format(translation.Tournament_Confirm_Success, participant.Tournament?.Name ?? string.Empty);
        }

        // Passing true asks Telegram to show the text as an alert popup rather than a brief
        // notice.
        await _botClient.SafeAnswerCallbackQuery(_logger, callback.Id, text, true, cancellationToken: cancellationToken);
    }
}
