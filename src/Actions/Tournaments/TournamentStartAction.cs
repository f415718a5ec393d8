/*
 * Starts a tournament from a chat command, collecting a missing tournament id and table count step
 * by step when dialog mode is allowed. Once both are known, it checks that the tournament exists
 * and that the sender is its organizer. It then hands the start to the tournament service, using
 * the tournament's own type as the bracket type, and reports the outcome in chat. The dialog saves
 * the partial command after each question and calls back into the start method once both values
 * are filled.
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
using ALDENO.Types;

namespace ALDENO.Actions.Tournaments;

public class TournamentStartAction : ActionsBase, ITournamentStartAction
{
	private readonly ITelegramBotClient _botClient;
	private readonly ITournamentRepository _tournamentRepositorySR;
	private readonly ITournamentService _tournamentService;
	private readonly Dialog _dialog;

	public TournamentStartAction(
		ILogger<TournamentStartAction> _logger,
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

	public async Task StartTournamentAsync(
		Message message,
		TournamentStartCommandData command,
		CancellationToken cancellationToken)
	{
		// In dialog mode an incomplete command goes to the dialog. Without dialog mode, the next
		// check ends it with a not-enough-data reply.
		if (!command.IsFull() && IsDialogModeAllowed())
		{
			await DialogAsync(message, command, cancellationToken);
			return;
		}

		if (!command.IsFull())
		{
			await _botClient.RespondInChat(message, Translation().Tournament_Start_Not_Enough_Data, cancellationToken: cancellationToken);
			return;
		}

		var player = await message.From.GetOrCreatePlayerAsync(_database, message.Chat.Id, cancellationToken);

		// This lookup serves only the existence and organizer checks below.
		var tournament = await _tournamentRepositorySR.GetTournamentAsync(command.TournamentId!.Value, false, false, false, null, cancellationToken);
		if (tournament == null)
		{
			await _botClient.RespondInChat(message, string.Format(Translation().Tournament_Not_Found, command.TournamentId), cancellationToken: cancellationToken);
			return;
		}

		// Only the organizer may start the tournament. Any other sender is stopped before the
		// service is called.
		if (tournament.OrganizerId != player.Id)
		{
			await _botClient.RespondInChat(message, Translation().Tournament_Start_Organizer_Only, cancellationToken: cancellationToken);
			return;
		}

		// A tournament with no type gets the enum's zero value as its bracket type.
		TournamentType bracketType = tournament.TournamentType.GetValueOrDefault();

		var (startedTournament, error, matchesCreated, groupCount) = await _tournamentService.StartTournamentAsync(
			command.TournamentId!.Value,
			player.Id,
			command.TablesCount!.Value,
			bracketType,
			null,
			cancellationToken);

		string text;
		if (error.HasValue)
		{
			// Status and participant-count failures get their own texts. Any other error gets the
			// generic failure text.
			text = error.Value switch
			{
				TournamentServiceError.InvalidStatus => Translation().Tournament_Start_Invalid_Status,
				TournamentServiceError.NotEnoughParticipants => Translation().Tournament_Start_Not_Enough_Participants,
				_ => Translation().Tournament_Start_Failed
			};
		}
		else
		{
			// The success text shows the requested table count.
			text = string.Format(Translation().Tournament_Start_Success, System.Net.WebUtility.HtmlEncode(startedTournament.Name), command.TablesCount);
		}

		await _botClient.RespondInChat(message, text, cancellationToken: cancellationToken);
	}

	public async Task DialogAsync(
		Message message,
		TournamentStartCommandData command,
		CancellationToken cancellationToken)
	{
		var ids = message.GetTelegramIds();
		var player = await message.From.GetOrCreatePlayerAsync(_database, message.Chat.Id, cancellationToken);
		// The text answers one step only: an id taken from it is not tried as the table count too.
		var text = message.Text;

		// Step 1: a reply that parses as an int becomes the id, and anything else asks again.
		// Taking the id clears the text.
		if (command.TournamentId == null)
		{
			if (text != null && int.TryParse(text.Trim(), out var tournamentId))
			{
				command.TournamentId = tournamentId;
				text = null;
			}
			else
			{
				var askId = await _botClient.RespondInChat(message, Translation().Tournament_Start_Ask_Id, cancellationToken: cancellationToken);
				await _dialog.UpdateAsync(ids, askId.MessageId, command, player.Id);
				return;
			}
		}

		if (command.TablesCount == null)
		{
			// Step 2: the table count must parse as a byte of at least 1. So "0", "-2" or "300"
			// re-ask the question.
			if (text != null && byte.TryParse(text.Trim(), out var tables) && tables >= 1)
			{
				command.TablesCount = tables;
			}
			else
			{
				var askTables = await _botClient.RespondInChat(message, Translation().Tournament_Start_Ask_Tables, cancellationToken: cancellationToken);
				await _dialog.UpdateAsync(ids, askTables.MessageId, command, player.Id);
				return;
			}
		}

		// The dialog is closed first. The filled command then re-enters StartTournamentAsync,
		// which runs the checks and the start.
		await _dialog.CompleteAsync(ids, message.MessageId, command, player.Id);
		await StartTournamentAsync(message, command, cancellationToken);
	}
}
