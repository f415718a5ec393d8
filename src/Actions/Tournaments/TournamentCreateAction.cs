using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using ALDENO.Actions.Abstractions;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.DataProviders.Models;
using ALDENO.Commands.Models;
using ALDENO.Tournaments;
using ALDENO.Types;

namespace ALDENO.Actions.Tournaments;

public class TournamentCreateAction : ActionsBase, ITournamentCreateAction
{
	private readonly ITelegramBotClient _botClient;
	private readonly ITournamentRepository _tournamentRepositorySR;
	private readonly Dialog _dialog;

	public TournamentCreateAction(
		ILogger<TournamentCreateAction> _logger,
		IDbService database,
		ITelegramBotClient _botClient,
		BotSettings botSettings,
		ITournamentRepository _tournamentRepositorySR,
		Dialog _dialog)
		: base(_logger, database, botSettings)
	{
		this._botClient = _botClient;
		this._tournamentRepositorySR = _tournamentRepositorySR;
		this._dialog = _dialog;
	}

	/// <summary>
	/// Entry point for tournament creation: an incomplete command goes to the dialog when dialog
	/// mode is allowed, otherwise it is rejected; only a full command reaches the insert.
	/// </summary>
	public async Task CreateTournamentAsync(
		Message message,
		TournamentCreateCommandData command,
		CancellationToken cancellationToken)
	{
		if (!command.IsFull() && IsDialogModeAllowed())
		{
			await DialogAsync(message, command, cancellationToken);
			return;
		}

		// Reached only when dialog mode is off, so missing fields cannot be collected
		// interactively.
		if (!command.IsFull())
		{
			await _botClient.RespondInChat(message, Translation().Tournament_Create_Not_Enough_Data, cancellationToken: cancellationToken);
			return;
		}

		// Resolve the organizer from the message sender
		var player = await message.From.GetOrCreatePlayerAsync(_database, message.Chat.Id, cancellationToken);

		// The null-forgiving operators rely on IsFull having checked these fields; self-scheduled
		// scores follow from the type policy rather than user input, and every new tournament
		// starts as Draft.
		var tournament = new TournamentModel
		{
			Name = command.Name!,
			TournamentType = command.TournamentType!.Value,
			IsOneDayFormat = command.IsOneDayFormat!.Value,
			SetsInMatch = command.SetsInMatch!.Value,
			StartDate = command.StartDate,
			ChatId = command.ChatId,
			OrganizerId = player.Id,
			AllowSelfScheduledScores = TournamentTypePolicy.AllowsSelfScheduledScores(command.TournamentType.Value),
			Status = TournamentStatus.Draft
		};

		tournament = await _tournamentRepositorySR.CreateTournamentAsync(tournament, cancellationToken);

		var successText = string.Format(Translation().Tournament_Create_Success, System.Net.WebUtility.HtmlEncode(tournament.Name), tournament.Id);
		await _botClient.RespondInChat(message, successText, cancellationToken: cancellationToken);
	}

	/// <summary>
	/// Fills missing fields one step per message: the first missing step tries to read the message
	/// text as its answer; a step that has no answer (it failed, or the text was taken by the step
	/// before) asks its question, saves the partial command to the dialog and returns. The next
	/// reply re-enters here with the saved command.
	/// </summary>
	public async Task DialogAsync(
		Message message,
		TournamentCreateCommandData command,
		CancellationToken cancellationToken)
	{
		var ids = message.GetTelegramIds();
		var player = await message.From.GetOrCreatePlayerAsync(_database, message.Chat.Id, cancellationToken);
		// The text answers one step only: the step that takes it clears it.
		var text = message.Text;

		// Step 1: ask for the name
		if (command.Name == null)
		{
			// A text starting with '/' is the command itself, not an answer, so it triggers the
			// question instead of becoming the name.
			if (text != null && !text.StartsWith('/'))
			{
				command.Name = text.Trim();
				text = null;
			}
			else
			{
				var askName = await _botClient.RespondInChat(message, Translation().Tournament_Create_Ask_Name, cancellationToken: cancellationToken);
				await _dialog.UpdateAsync(ids, askName.MessageId, command, player.Id);
				return;
			}
		}

		// Step 2: ask for the tournament type
		if (command.TournamentType == null)
		{
			// Accepts 1 to 5 and maps it to the zero-based enum, so an answer of 3 becomes
			// (TournamentType)2. Types beyond the fifth enum value cannot be chosen here.
			if (text != null && int.TryParse(text.Trim(), out var typeNumber) && typeNumber >= 1 && typeNumber <= 5)
			{
				command.TournamentType = (TournamentType)(typeNumber - 1);
				text = null;
			}
			else
			{
				var askType = await _botClient.RespondInChat(message, Translation().Tournament_Create_Ask_Type, cancellationToken: cancellationToken);
				await _dialog.UpdateAsync(ids, askType.MessageId, command, player.Id);
				return;
			}
		}

		// Step 3: ask for the format (one-day vs multi-day)
		if (command.IsOneDayFormat == null)
		{
			// Only the exact strings "1" and "2" are accepted; surrounding spaces are not trimmed
			// here, unlike the other steps.
			if (text == "1")
			{
				command.IsOneDayFormat = true;
				text = null;
			}
			else if (text == "2")
			{
				command.IsOneDayFormat = false;
				text = null;
			}
			else
			{
				var askFormat = await _botClient.RespondInChat(message, Translation().Tournament_Create_Ask_OneDay, cancellationToken: cancellationToken);
				await _dialog.UpdateAsync(ids, askFormat.MessageId, command, player.Id);
				return;
			}
		}

		// Step 4: ask for sets per match
		if (command.SetsInMatch == null)
		{
			// Parsing as byte rejects negatives and values over 255 before the 1 to 7 range check.
			if (text != null && byte.TryParse(text.Trim(), out var sets) && sets >= 1 && sets <= 7)
			{
				command.SetsInMatch = sets;
			}
			else
			{
				var askSets = await _botClient.RespondInChat(message, Translation().Tournament_Create_Ask_Sets, cancellationToken: cancellationToken);
				await _dialog.UpdateAsync(ids, askSets.MessageId, command, player.Id);
				return;
			}
		}

		// The dialog is closed before creation, so a failure in CreateTournamentAsync does not
		// leave the dialog open; the command is full at this point, so the call goes straight to
		// the insert path.
		await _dialog.CompleteAsync(ids, message.MessageId, command, player.Id);
		await CreateTournamentAsync(message, command, cancellationToken);
	}
}
