/*
 * Declares registering new games from parsed command data, one at a time or in batches, with a
 * dialog path for single commands. Message-based overloads act on a chat message. The others
 * return the game, the game with a registration status, or batch entities for the target chat ids.
 */
using Telegram.Bot.Types;
using ALDENO.Commands.Models;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Actions.Abstractions;

public interface INewGameAction : IAldenoAction
{
	/// <summary>
	/// The switch texts the player can use to change a hand's rating type.
	/// </summary>
	List<string> HandTypeSwitches { get; }
	Task DialogAsync(Message message, NewCommandData command, CancellationToken cancellationToken);
	string GenerateChangeRatingTypeInstruction();
	Task RegisterNewGameAsync(Message message, NewCommandData command, CancellationToken cancellationToken);
	Task<GameModel> RegisterNewGameAsync(NewCommandData command, CancellationToken cancellationToken);
	/// <summary>
	/// Like the overload above, but also returns the registration status.
	/// </summary>
	Task<(GameModel game, GameRegistrationStatus status)> RegisterNewGameWithStatusAsync(NewCommandData command, CancellationToken cancellationToken);
	Task RegisterNewGamesAsync(Message message, List<NewCommandData> commands, List<string> failedCommands, CancellationToken cancellationToken);
	Task<List<GameBatchEntity>> RegisterNewGamesAsync(TelegramIds targetChatIds, List<NewCommandData> commands, CancellationToken cancellationToken);
}
