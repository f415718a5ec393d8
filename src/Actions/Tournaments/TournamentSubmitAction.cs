/*
 * Records a match score submitted from chat. A missing match id or score is collected through a
 * dialog when dialog mode is allowed. With a full command, it looks up the match, works out
 * whether the sender organizes that match's tournament, and passes the score to the tournament
 * service. The service decides whether the result is final or still pending. The reply shows the
 * confirmed score, the pending score, or a translated error.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Commands.Parsers;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.Tournaments;
using ALDENO.Types;

namespace ALDENO.Actions.Tournaments;

public class TournamentSubmitAction : ActionsBase, ITournamentSubmitAction
{
	private readonly ITelegramBotClient _botClient;
	private readonly ITournamentRepository _tournamentRepositorySR;
	private readonly ITournamentService _tournamentService;
	private readonly Dialog _dialog;

	public TournamentSubmitAction(
		ILogger<TournamentSubmitAction> _logger,
		IDbService database,
		ITelegramBotClient _botClient,
		BotSettings botSettings,
		ITournamentRepository _tournamentRepositorySR,
		ITournamentService _tournamentService,
		Dialog _dialog)
		: base(_logger, database, botSettings)
	{
		this._botClient = _botClient;
		this._tournamentRepositorySR = _tournamentRepositorySR;
		this._tournamentService = _tournamentService;
		this._dialog = _dialog;
	}

	public async Task SubmitScoreAsync(
		Message message,
		TournamentSubmitCommandData command,
		CancellationToken cancellationToken)
	{
		// In dialog mode an incomplete command goes to the dialog. Without dialog mode, the next
		// check replies that data is missing.
		if (!command.IsFull() && IsDialogModeAllowed())
		{
			await DialogAsync(message, command, cancellationToken);
			return;
		}

		if (!command.IsFull())
		{
			await _botClient.RespondInChat(message, Translation().Tournament_Submit_Not_Enough_Data, cancellationToken: cancellationToken);
			return;
		}

		var player = await message.From.GetOrCreatePlayerAsync(_database, message.Chat.Id, cancellationToken);

		// The match supplies the tournament id used for the organizer check and for the service
		// call.
		var match = await _tournamentRepositorySR.GetMatchAsync(command.MatchId!.Value, cancellationToken);
		if (match == null)
		{
			await _botClient.RespondInChat(message, string.Format(Translation().Tournament_Submit_Match_Not_Found, command.MatchId), cancellationToken: cancellationToken);
			return;
		}

		// If the tournament cannot be loaded, the ?. yields null, which never equals a player id.
		// The sender is then treated as not the organizer.
		var isOrganizer = (await _tournamentRepositorySR.GetTournamentAsync(match.TournamentId, false, false, false, null, cancellationToken))?.OrganizerId == player.Id;

		// Permission, participation and match-state rules are enforced by the service and come
		// back as errors, which the switch below maps to texts.
		var (result, error) = await _tournamentService.SubmitScoreAsync(
			command.MatchId!.Value,
			match.TournamentId,
			player.Id,
			command.Score1!.Value,
			command.Score2!.Value,
			isOrganizer,
			cancellationToken);

		string text;
		if (error.HasValue)
		{
			// Each known refusal has its own text. Any other error gets the generic failure text.
			text = error.Value switch
			{
				TournamentServiceError.TournamentNotActive => Translation().Tournament_Submit_Not_Active,
				TournamentServiceError.OrganizerOnly => Translation().Tournament_Submit_Organizer_Only,
				TournamentServiceError.NotParticipant => Translation().Tournament_Submit_Not_Participant,
				TournamentServiceError.MatchAlreadyCompleted => Translation().Tournament_Submit_Already_Completed,
				TournamentServiceError.MatchNotStarted => Translation().Tournament_Submit_Not_Started,
				_ => Translation().Tournament_Submit_Failed
			};
		}
		else
		{
			// Only a Completed status uses the confirmed text. Any other status returned on
			// success uses the pending text. Both show the scores stored in the result.
			text = result.Status == TournamentMatchStatus.Completed
				? string.Format(Translation().Tournament_Submit_Confirmed, result.Score1, result.Score2)
				: string.Format(Translation().Tournament_Submit_Pending, result.Score1, result.Score2);
		}

		await _botClient.RespondInChat(message, text, cancellationToken: cancellationToken);
	}

	public async Task DialogAsync(
		Message message,
		TournamentSubmitCommandData command,
		CancellationToken cancellationToken)
	{
		var ids = message.GetTelegramIds();
		var player = await message.From.GetOrCreatePlayerAsync(_database, message.Chat.Id, cancellationToken);

		// Step 1: a reply that parses as an int becomes the match id, and anything else asks for
		// it again.
		if (command.MatchId == null)
		{
			if (message.Text != null && int.TryParse(message.Text.Trim(), out var matchId))
			{
				command.MatchId = matchId;
			}
			else
			{
				var askMatchId = await _botClient.RespondInChat(message, Translation().Tournament_Submit_Ask_Match_Id, cancellationToken: cancellationToken);
				await _dialog.UpdateAsync(ids, askMatchId.MessageId, command, player.Id);
				return;
			}
		}

		// Step 2: both scores are read from a single reply through ScoreParser. If either score is
		// still missing, the pair is asked for again.
		if (command.Score1 == null || command.Score2 == null)
		{
			if (message.Text != null && ScoreParser.TryParseScoreValue(message.Text, false, out var score1, out var score2))
			{
				command.Score1 = score1;
				command.Score2 = score2;
			}
			else
			{
				var askScore = await _botClient.RespondInChat(message, Translation().Tournament_Submit_Ask_Score, cancellationToken: cancellationToken);
				await _dialog.UpdateAsync(ids, askScore.MessageId, command, player.Id);
				return;
			}
		}

		// The dialog is closed first. The filled command then re-enters SubmitScoreAsync, which
		// looks up the match and submits the score.
		await _dialog.CompleteAsync(ids, message.MessageId, command, player.Id);
		await SubmitScoreAsync(message, command, cancellationToken);
	}
}
