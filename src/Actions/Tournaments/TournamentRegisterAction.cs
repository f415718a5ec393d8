/*
 * Handles the buttons players use to join or leave a tournament. Register and unregister each call
 * the tournament service and answer the callback with translated text, and each known service
 * error maps to its own message. A helper reads the tournament and the participant row back to
 * explain the player's state after a failure. Register resolves the player from the callback
 * itself, while unregister receives an already resolved player.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using ALDENO.Actions.Abstractions;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.Tournaments;
using ALDENO.Types;

namespace ALDENO.Actions.Tournaments;

public class TournamentRegisterAction : ActionsBase, ITournamentRegisterAction
{
    private readonly ILogger<TournamentRegisterAction> _logger;
    private readonly ITelegramBotClient _botClient;
    private readonly ITournamentService _tournamentService;
    private readonly ITournamentRepository _tournamentRepository;

    /// <summary>
    /// Public key that names this action's register callback.
    /// </summary>
    public const string REGISTER = "TournamentRegister";

    public TournamentRegisterAction(
        ILogger<TournamentRegisterAction> _logger,
        IDbService database,
        ITelegramBotClient _botClient,
        BotSettings botSettings,
        ITournamentService _tournamentService,
        ITournamentRepository _tournamentRepository)
        : base(_logger, database, botSettings)
    {
        this._logger = _logger;
        this._botClient = _botClient;
        this._tournamentService = _tournamentService;
        this._tournamentRepository = _tournamentRepository;
    }

    public async Task HandleRegisterCallbackAsync(CallbackQuery callback, int tournamentId, CancellationToken cancellationToken)
    {
        // Callback.Message may be null, so the chat id passed to the player lookup may be null
        // too.
        var player = await callback.From.GetOrCreatePlayerAsync(_database, callback.Message?.Chat.Id, cancellationToken);
        // Registration here always uses HandType.Main. The tournament returned alongside the
        // participant supplies the name in the success text.
        var (participant, tournament, error) = await _tournamentService.RegisterAsync(tournamentId, player.Id, HandType.Main, cancellationToken);
        var translation = Translation();
        string text;
        if (error.HasValue)
        {
            // Each listed error has its own text. Anything else falls to the generic failure text.
            text = error.Value switch
            {
                TournamentServiceError.TournamentNotFound => translation.Tournament_Register_NotFound,
                TournamentServiceError.RegistrationClosed => translation.Tournament_Register_Closed,
                TournamentServiceError.AlreadyRegistered => translation.Tournament_Register_Already,
                TournamentServiceError.RemovedByOrganizer => translation.Tournament_Register_Removed,
                TournamentServiceError.TournamentFull => translation.Tournament_Register_Full,
                TournamentServiceError.ParticipantRatingNotEligible => translation.Tournament_Register_RatingNotEligible,
                _ => translation.Tournament_Register_Failed
            };
        }
        else
        {
            text = string.Format(translation.Tournament_Register_Success, tournament.Name);
        }

        await _botClient.SafeAnswerCallbackQuery(_logger, callback.Id, text, true, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Withdraws the button presser's registration. Success is acknowledged without a popup (the
    /// announcement shows the new count); a refusal is told in a popup alert.
    /// </summary>
    public async Task HandleUnregisterCallbackAsync(CallbackQuery callback, PlayerModel player, int tournamentId, CancellationToken cancellationToken)
    {
        // A null result means the registration was withdrawn.
        var error = await _tournamentService.CancelRegistrationAsync(tournamentId, player.Id, cancellationToken);
        var translation = Translation();
        // The tournament having started blocks cancellation, and that case reuses the
        // registration-closed text.
        string? text = error switch
        {
            null => null,
            TournamentServiceError.TournamentNotFound => translation.Tournament_Register_NotFound,
            TournamentServiceError.CannotCancelAfterStart => translation.Tournament_Register_Closed,
            _ => translation.Tournament_Register_Failed
        };

        // On success the text is null and the alert flag is false too, so the button press is
        // simply acknowledged with no popup.
        await _botClient.SafeAnswerCallbackQuery(_logger, callback.Id, text, text != null, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Tells the player where they stand after a failed (un)registration: the tournament is gone,
    /// they are registered, or registration is closed; null when nothing specific applies.
    /// </summary>
    public async Task<string?> DescribeStateAfterFailureAsync(int playerId, int tournamentId, bool isRegister, CancellationToken cancellationToken)
    {
        var translation = Translation();
        // Only the tournament's existence and its status are used from this lookup.
        var tournament = await _tournamentRepository.GetTournamentAsync(tournamentId, cancellationToken: cancellationToken);
        if (tournament == null)
        {
            return translation.Tournament_Register_NotFound;
        }

        var participant = await _tournamentRepository.GetParticipantAsync(tournamentId, playerId, cancellationToken);
        // A participant row counts as registered only while RemovedAt is null. A removed row falls
        // through to the status check like a missing one.
        if (participant is { RemovedAt: null })
        {
            return translation.Tournament_Register_Already;
        }

        // For example, a player who is not registered while status is still Registration gets
        // null, and the caller chooses its own text. In any other status the player gets the
        // closed text.
        return tournament.Status == TournamentStatus.Registration ? null : translation.Tournament_Register_Closed;
    }
}
