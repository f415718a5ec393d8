/*
 * Answers a callback query by passing it and the current player to the top action's
 * NavigateThroughTopAsync; this class parses nothing from the callback data itself.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations;
public class TopNavigateCommand : AbstractCommand
{
	private readonly TopAction _topSR;

	public TopNavigateCommand(TopAction topSR, ALDENO.Configuration.AldenoConfiguration _aldenoConfiguration)
	{
		_topSR = topSR;
		Model = new TopCommandData(_aldenoConfiguration);
	}

	internal TopCommandData Model { get; set; }

	/// <inheritdoc/>
	public override async Task ExecuteAsync(CancellationToken cancellationToken)
	{
		await this.InitializeAction(_topSR).NavigateThroughTopAsync(CallbackQuery, Player, cancellationToken);
	}
}
