/*
 * Handles a chat choice in the top flow: only the callback query goes to AskIntervalAsync, so
 * unlike the other top callbacks no player is passed.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations;
public class TopSelectChatCommand : AbstractCommand
{
	private readonly TopAction _topSR;

	public TopSelectChatCommand(TopAction topSR, ALDENO.Configuration.AldenoConfiguration _aldenoConfiguration)
	{
		_topSR = topSR;
		Model = new TopCommandData(_aldenoConfiguration);
	}

	internal TopCommandData Model { get; set; }

	/// <inheritdoc/>
	public override async Task ExecuteAsync(CancellationToken cancellationToken)
	{
		await this.InitializeAction(_topSR).AskIntervalAsync(CallbackQuery, cancellationToken);
	}
}
