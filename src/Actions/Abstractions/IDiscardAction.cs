/*
 * Declares game discarding driven by Telegram callbacks: asking about a set of games, selecting a
 * game, then discarding the selected games or all of them. DiscardGameAsync and DiscardGamesAsync
 * are the callback-free forms. They take a game or game ids, the acting player and the chat
 * language, and return the affected games.
 */
using Telegram.Bot.Types;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Actions.Abstractions;

public interface IDiscardAction : IAldenoAction
{
	Task AskDiscardAsync(IEnumerable<GameModel> discardingGames, CallbackQuery callbackQuery, PlayerModel confirmer, string chatLanguage, CancellationToken cancellationToken);
	Task DiscardAllAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken);
	/// <summary>
	/// The updateMessages flag is passed by the caller, and the token may be omitted.
	/// </summary>
	Task<GameModel> DiscardGameAsync(GameModel game, PlayerModel discarder, bool updateMessages, string chatLanguage, CancellationToken cancellationToken = default);
	Task<List<GameModel>> DiscardGamesAsync(IEnumerable<int> selectedGames, PlayerModel player, TelegramIds chatIds, string chatLanguage, CancellationToken cancellationToken);
	Task DiscardSelectedAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken);
	Task SelectGameAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken);
}
