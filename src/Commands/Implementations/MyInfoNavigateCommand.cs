/*
 * Handles a callback query rather than a message, forwarding it with the current player to the
 * history action's NavigateThroughHistoryAsync; this class reads no callback data itself.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

/// <summary>
/// Navigates through the activity history for the player.
/// </summary>
public class MyInfoNavigateCommand : AbstractCommand
{
	private readonly HistoryAction _historySR;

	public MyInfoNavigateCommand(HistoryAction historySR)
	{
		_historySR = historySR;
	}

	public override async Task ExecuteAsync(CancellationToken cancellationToken)
	{
		await this.InitializeAction(_historySR).NavigateThroughHistoryAsync(CallbackQuery, Player, cancellationToken);
	}
}
