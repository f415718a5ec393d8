/*
 * Counterpart of the unfiltered history navigation: the callback query and player are forwarded to
 * NavigateThroughFilteredHistoryAsync on the same history action type, and nothing is parsed
 * before that call.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

/// <summary>
/// Navigates through filtered activity history.
/// </summary>
public class MyInfoNavigateFilteredCommand : AbstractCommand
{
	private readonly HistoryAction _historySR;

	public MyInfoNavigateFilteredCommand(HistoryAction historySR)
	{
		_historySR = historySR;
	}

	public override async Task ExecuteAsync(CancellationToken cancellationToken)
	{
		await this.InitializeAction(_historySR).NavigateThroughFilteredHistoryAsync(CallbackQuery, Player, cancellationToken);
	}
}
