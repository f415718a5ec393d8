/*
 * Parses a /top message into a TopCommandData with an interval and a limit, then passes message,
 * player and model to TopListAsync. In group chats each value comes from the arguments if valid,
 * otherwise from stored chat settings, otherwise from configuration.
 */
using Telegram.Bot.Types.Enums;
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Extensions;

namespace ALDENO.Commands.Implementations;
public class TopCommand : AbstractCommand
{
	private IChatService _chatService;
	private const string COMMAND_NAME = "/top";
	private readonly IDbService _databaseSR;
	private readonly TopAction _topSR;

	public TopCommand(
		IDbService databaseSR,
		TopAction topSR,
		IChatService _chatService,
		ALDENO.Configuration.AldenoConfiguration _aldenoConfiguration)
	{
		this._chatService = _chatService;
		_databaseSR = databaseSR;
		_topSR = topSR;
		Model = new TopCommandData(_aldenoConfiguration);
	}

	internal TopCommandData Model { get; set; }

	/// <inheritdoc/>
	internal override async Task<AbstractCommand> ParseMessageAsync()
	{
		Model.Command = Message.GetCommandName(COMMAND_NAME);

		if (Model.Command == null
			|| Message.Text == null
			|| Message.Entities == null)
		{
			return null;
		}

		// In a private chat Type and Limit keep whatever the TopCommandData constructor set, and
		// no chat lookup is made.
		if (Message.Chat.Type == ChatType.Private)
		{
			return this;
		}

		// Arguments start right after entity 0: for '/top X 15' with the command at offset 0 and
		// length 4, this yields ' X 15' and parts ['X', '15'].
		var arguments = Message.Text[(Message.Entities[0].Offset + Message.Entities[0].Length)..];
		var parts = arguments.Split(' ', StringSplitOptions.RemoveEmptyEntries); // [ interval, limit ]

		var chatId = Message.Chat.Id;
		var chat = await _chatService.GetChatInfoAsync(chatId, default);

		// IsDefined is needed because Enum.TryParse also accepts numeric strings such as '99' that
		// no TopInterval member may have.
		if (parts.Length >= 1
			&& Enum.TryParse<Types.TopInterval>(parts[0], true, out var interval)
			&& Enum.IsDefined(interval))
		{
			Model.Type = interval;
		}
		else if (chat != null)
		{
			Model.Type = chat.TopInterval;
		}
		else
		{
			Model.Type = BotSettings.Configuration.TopIntervalInChat;
		}

		// The limit is read even when the first word was not a valid interval: '/top foo 15' keeps
		// the chat's interval with a limit of 15.
		if (parts.Length >= 2 && int.TryParse(parts[1], out var limit))
		{
			Model.Limit = limit;
		}
		else if (chat != null)
		{ 
			Model.Limit = chat.TopLimit;
		}
		else
		{
			// Unknown chat falls back to the limit configured for chats, as the interval does.
			Model.Limit = BotSettings.Configuration.TopLimitInChat;
		}

		return this;
	}

	/// <inheritdoc/>
	public override async Task ExecuteAsync(CancellationToken cancellationToken)
	{
		await this.InitializeAction(_topSR).TopListAsync(Message, Player, Model, cancellationToken);
	}
}
