/*
 * Declares game confirmation. Two overloads work from Telegram callbacks, one of them confirming
 * several games. The third confirms a given game for a confirmer and chat language and returns the
 * game.
 */
using Telegram.Bot.Types;
using ALDENO.DataProviders.Models;

namespace ALDENO.Actions.Abstractions;

public interface IConfirmAction : IAldenoAction
{
	Task ConfirmGameAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken);
	Task<GameModel> ConfirmGameAsync(GameModel game, PlayerModel confirmer, string chatLanguage, CancellationToken cancellationToken);
	Task ConfirmGamesAsync(CallbackQuery callbackQuery, CancellationToken cancellationToken);
}
