/*
 * Submits a tournament score from parsed command data in a message, either directly or through the
 * dialog path.
 */
using Telegram.Bot.Types;
using ALDENO.Commands.Models;

namespace ALDENO.Actions.Abstractions;

public interface ITournamentSubmitAction : IAldenoAction
{
	Task SubmitScoreAsync(Message message, TournamentSubmitCommandData command, CancellationToken cancellationToken);
	Task DialogAsync(Message message, TournamentSubmitCommandData command, CancellationToken cancellationToken);
}
