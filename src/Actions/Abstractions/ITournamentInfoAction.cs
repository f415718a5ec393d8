/*
 * Shows one tournament, chosen by id, in response to a chat message.
 */
using Telegram.Bot.Types;

namespace ALDENO.Actions.Abstractions;

public interface ITournamentInfoAction : IAldenoAction
{
	Task ShowTournamentAsync(Message message, int tournamentId, CancellationToken cancellationToken);
}
