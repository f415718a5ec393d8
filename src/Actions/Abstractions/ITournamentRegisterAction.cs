using Telegram.Bot.Types;

namespace ALDENO.Actions.Abstractions;

/// <summary>
/// Registers the pressing user in a tournament from a button.
/// </summary>
public interface ITournamentRegisterAction : IAldenoAction
{
	Task HandleRegisterCallbackAsync(CallbackQuery callback, int tournamentId, CancellationToken cancellationToken);
}
