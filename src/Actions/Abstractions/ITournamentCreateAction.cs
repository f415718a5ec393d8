/*
 * Creates a tournament from parsed command data sent in a message, either directly or through the
 * dialog path.
 */
using Telegram.Bot.Types;
using ALDENO.Commands.Models;

namespace ALDENO.Actions.Abstractions;

public interface ITournamentCreateAction : IAldenoAction
{
	Task CreateTournamentAsync(Message message, TournamentCreateCommandData command, CancellationToken cancellationToken);
	Task DialogAsync(Message message, TournamentCreateCommandData command, CancellationToken cancellationToken);
}
