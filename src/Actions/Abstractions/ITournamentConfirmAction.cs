/*
 * Handles a confirmation button press for one participant of one tournament.
 */
using Telegram.Bot.Types;

namespace ALDENO.Actions.Abstractions;

public interface ITournamentConfirmAction : IAldenoAction
{
	Task HandleConfirmCallbackAsync(CallbackQuery callback, int tournamentId, int participantId, CancellationToken cancellationToken);
}
