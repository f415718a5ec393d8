/*
 * Builds and sends an HTML summary of one tournament. It loads the tournament with related data,
 * counts active participants and finished matches, and maps status and type to translated labels.
 * It then appends optional lines for match progress, start time and entry fee. A missing
 * tournament gets a not-found reply instead. Free text such as the name and the fee note is
 * HTML-encoded before it is placed into the message.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using ALDENO.Actions.Abstractions;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Extensions;
using ALDENO.Tournaments;
using ALDENO.Types;

namespace ALDENO.Actions.Tournaments;

public class TournamentInfoAction : ActionsBase, ITournamentInfoAction
{
	private readonly ITelegramBotClient _botClient;
	private readonly ITournamentRepository _tournamentRepositorySR;

	public TournamentInfoAction(
		ILogger<TournamentInfoAction> _logger,
		IDbService database,
		ITelegramBotClient _botClient,
		BotSettings botSettings,
		ITournamentRepository _tournamentRepositorySR)
		: base(_logger, database, botSettings)
	{
		this._botClient = _botClient;
		this._tournamentRepositorySR = _tournamentRepositorySR;
	}

	public async Task ShowTournamentAsync(Message message, int tournamentId, CancellationToken cancellationToken)
	{
		// Participants and Matches are read from this result below, so the lookup has to return
		// them loaded.
		var tournament = await _tournamentRepositorySR.GetTournamentAsync(tournamentId, true, true, false, null, cancellationToken);
		if (tournament == null)
		{
			await _botClient.RespondInChat(
				message,
				string.Format(Translation().Tournament_Not_Found, tournamentId),
				cancellationToken: cancellationToken);
			return;
		}

		// Participants with a RemovedAt stamp are left out. For example, 10 rows with 2 removed
		// count as 8.
		var participantCount = tournament.Participants.Count(p => p.RemovedAt == null);
		// Walkovers count as finished alongside played matches. The total counts every match,
		// whatever its status.
		var completedMatches = tournament.Matches.Count(m => m.Status == TournamentMatchStatus.Completed || m.Status == TournamentMatchStatus.Walkover);
		var totalMatches = tournament.Matches.Count;

		// A status without a translation falls back to its enum name.
		var statusText = tournament.Status switch
		{
			TournamentStatus.Draft => Translation().Tournament_Status_Draft,
			TournamentStatus.Registration => Translation().Tournament_Status_Registration,
			TournamentStatus.Active => Translation().Tournament_Status_Active,
			TournamentStatus.Finished => Translation().Tournament_Status_Finished,
			TournamentStatus.Cancelled => Translation().Tournament_Status_Cancelled,
			_ => tournament.Status.ToString()
		};

		// TournamentType is nullable here, since the start action reads it with GetValueOrDefault.
		// A null or untranslated value falls to ToString, which gives an empty string for null.
		var typeText = tournament.TournamentType switch
		{
			TournamentType.RoundRobin => Translation().Tournament_Type_RoundRobin,
			TournamentType.SingleElimination => Translation().Tournament_Type_SingleElimination,
			TournamentType.Mixed => Translation().Tournament_Type_Mixed,
			TournamentType.League => Translation().Tournament_Type_League,
			TournamentType.DoubleRoundRobin => Translation().Tournament_Type_DoubleRoundRobin,
			TournamentType.ConsolationShort => Translation().Tournament_Type_ConsolationShort,
			TournamentType.ConsolationLong => Translation().Tournament_Type_ConsolationLong,
			TournamentType.ConsolationMixed => Translation().Tournament_Type_ConsolationMixed,
			_ => tournament.TournamentType.ToString()!
		};

		// The cap is appended only when MaxParticipants has a value. This gives, for example,
		// "8/16" with a cap of 16, or just "8" without one.
		var stats = $"🏓 <b>{System.Net.WebUtility.HtmlEncode(tournament.Name)}</b> (ID: {tournament.Id})\n" +
			$"{Translation().Tournament_Info_Status}: {statusText}\n" +
			$"{Translation().Tournament_Info_Type}: {typeText}\n" +
			$"{Translation().Tournament_Info_Sets}: {tournament.SetsInMatch}\n" +
			$"{Translation().Tournament_Info_Participants}: {participantCount}" +
			$"{(tournament.MaxParticipants.HasValue ? $"/{tournament.MaxParticipants}" : "")}\n";

		// Progress appears only for an active tournament that already has matches. Completed and
		// total counts are passed as format arguments, for example 3 and 10.
		if (tournament.Status == TournamentStatus.Active && totalMatches > 0)
		{
			stats += string.Format(Translation().Tournament_Info_Matches, completedMatches, totalMatches) + "\n";
		}

		if (tournament.StartDate.HasValue)
		{
			// Formatting of the start value is left to TournamentTimeFormatter, which receives the
			// whole tournament.
			stats += $"{Translation().Tournament_Info_Start}: {TournamentTimeFormatter.FormatStart(tournament)}\n";
		}

		if (tournament.EntryFeeNote != null)
		{
			// The fee note is free text, so it is encoded the same way as the name.
			stats += $"{Translation().Tournament_Info_Fee}: {System.Net.WebUtility.HtmlEncode(tournament.EntryFeeNote)}\n";
		}

		await _botClient.RespondInChat(message, stats, cancellationToken: cancellationToken);
	}
}
