/*
 * Starts a tournament from parsed command data in a message, either directly or through the dialog
 * path.
 */
using Telegram.Bot.Types;
using ALDENO.Commands.Models;

namespace ALDENO.Actions.Abstractions;

public interface ITournamentStartAction : IAldenoAction
{
	Task StartTournamentAsync(Message message, TournamentStartCommandData command, CancellationToken cancellationToken);
	Task DialogAsync(Message message, TournamentStartCommandData command, CancellationToken cancellationToken);
}
