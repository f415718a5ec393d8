/*
 * Declares reverting games. It covers asking from a message, selecting games by callback, then
 * reverting the selected games or all of them. It also reverts one game by id for a user id and
 * undoes an imported external tournament from a callback.
 */
using Telegram.Bot.Types;
using ALDENO.DataProviders.Models;

namespace ALDENO.Actions.Abstractions;

public interface IRevertAction : IAldenoAction
{
	Task AskRevertAsync(Message message, PlayerModel player, CancellationToken cancellationToken);
	Task RevertAllAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken);
	/// <summary>
	/// Callback-free form that works on a game id and user id and returns the game.
	/// </summary>
	Task<GameModel> RevertGameAsync(int gameId, int userId, CancellationToken cancellationToken);
	Task RevertSelectedAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken);
	Task SelectGameAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken);
	Task RevertExternalTournamentAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken);
}
