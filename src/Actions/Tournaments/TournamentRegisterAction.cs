using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using ALDENO.Actions.Abstractions;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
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

    public const string REGISTER = "TournamentRegister";

    /// <summary>
    /// Registers the button presser with HandType.Main and reports the outcome as a popup alert;
    /// errors not listed fall back to the generic failure text.
    /// </summary>
    public async Task HandleRegisterCallbackAsync(CallbackQuery callback, int tournamentId, CancellationToken cancellationToken)
    {
        var player = await callback.From.GetOrCreatePlayerAsync(_database, callback.Message?.Chat.Id, cancellationToken);
        var (participant, tournament, error) = await _tournamentService.RegisterAsync(tournamentId, player.Id, HandType.Main, cancellationToken);
        var translation = Translation();
        string text;
        if (error.HasValue)
        {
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
            // On success the name comes from the tournament returned by the service.
            text = string.Format(translation.Tournament_Register_Success, tournament.Name);
        }

        await _botClient.SafeAnswerCallbackQuery(_logger, callback.Id, text, true, cancellationToken: cancellationToken);
    }
}
