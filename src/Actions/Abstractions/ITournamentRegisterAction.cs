using Telegram.Bot.Types;
using ALDENO.DataProviders.Models;

namespace ALDENO.Actions.Abstractions;

/// <summary>
/// Registers the pressing user in a tournament from a button.
/// </summary>
public interface ITournamentRegisterAction : IAldenoAction
{
	Task HandleRegisterCallbackAsync(CallbackQuery callback, int tournamentId, CancellationToken cancellationToken);

	/// <summary>
	/// Withdraws the pressing player's registration from a button.
	/// </summary>
	Task HandleUnregisterCallbackAsync(CallbackQuery callback, PlayerModel player, int tournamentId, CancellationToken cancellationToken);

	/// <summary>
	/// The answer for a failed (un)registration callback, from the player's state in the
	/// tournament; null when there is nothing specific to say.
	/// </summary>
	Task<string?> DescribeStateAfterFailureAsync(int playerId, int tournamentId, bool isRegister, CancellationToken cancellationToken);
}
