/*
 * Answers a callback query by passing it and the current player to the top action's AskChatAsync,
 * the callback form of the call that TopPersonalCommand makes with telegram ids.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations;
public class TopBackCommand : AbstractCommand
{
	private readonly TopAction _topSR;

	public TopBackCommand(TopAction topSR, ALDENO.Configuration.AldenoConfiguration _aldenoConfiguration)
	{
		_topSR = topSR;
		Model = new TopCommandData(_aldenoConfiguration);
	}

	internal TopCommandData Model { get; set; }

	/// <inheritdoc/>
	public override async Task ExecuteAsync(CancellationToken cancellationToken)
	{
		await this.InitializeAction(_topSR).AskChatAsync(CallbackQuery, Player, cancellationToken);
	}
}
