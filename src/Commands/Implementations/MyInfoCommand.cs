/*
 * Answers a text message by passing it and the current player to the history action's
 * MyInfoCommandAsync, with no parsing of the message in this class.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations;

/// <summary>
/// Shows activity history for the player.
/// </summary>
public class MyInfoCommand : AbstractCommand
{
	private readonly HistoryAction _historySR;

	public MyInfoCommand(HistoryAction historySR)
	{
		_historySR = historySR;
	}

	public override async Task ExecuteAsync(CancellationToken cancellationToken)
	{
		await this.InitializeAction(_historySR).MyInfoCommandAsync(Message, Player, cancellationToken);
	}
}
