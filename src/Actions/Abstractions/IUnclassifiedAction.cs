/*
 * Groups assorted operations, most of them message-driven. These are cancelling a player's current
 * dialog, importing and recalculating ratings, refreshing commands, and the MigrateTagsAsync and
 * BackfillRttfCityBornAsync data passes. The rest are removing join messages and keyboards,
 * reporting system status, TestAsync, and updating a player's avatar image.
 */
using Telegram.Bot.Types;
using ALDENO.Commands.Models;
using ALDENO.DataProviders.Models;

namespace ALDENO.Actions.Abstractions;

public interface IUnclassifiedAction : IAldenoAction
{
	Task CancelCurrentDialogAsync(Message message, PlayerModel player, CancellationToken cancellationToken);
	Task ImportRatingAsync(Message message, RatingImportCommandData command, CancellationToken cancellationToken);
	Task RecalculateRatingAsync(Message message, CancellationToken cancellationToken);
	Task RefreshCommandsAsync(Message message, CancellationToken cancellationToken);
	Task MigrateTagsAsync(Message message, CancellationToken cancellationToken);
	Task BackfillRttfCityBornAsync(Message message, CancellationToken cancellationToken);
	Task RemoveJoinMessageAsync(Message message, CancellationToken cancellationToken);
	/// <summary>
	/// Unlike the other members it returns void, so callers cannot await its completion.
	/// </summary>
	void RemoveKeyboard(Message message, CancellationToken cancellationToken);
	Task SystemStatusAsync(Message message, CancellationToken cancellationToken);
	Task TestAsync(Message message, CancellationToken cancellationToken);
	Task UpdateAvatarImageAsync(PlayerModel player, CancellationToken cancellationToken);
}
