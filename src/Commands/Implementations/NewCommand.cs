/*
 * Turns a /new message into a NewCommandData record of one game: chat and topic, up to two player
 * hands and a score pair. ParseMessageAsync fills the model from the message text and entities,
 * returning null when the message is not a usable /new, and ExecuteAsync then hands the message
 * and model to the new-game action. The model is created in the constructor, so parsing must run
 * before execution for its fields to be set.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Commands.Parsers;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Extensions;

namespace ALDENO.Commands.Implementations;

/// <summary>
/// Registers a new game with the players and their scores.
/// </summary>
public class NewCommand : AbstractCommand
{
	#region Private Fields

	private IDbService _databaseSR;
	private Actions.Abstractions.INewGameAction _newGameSR;
	private Commands.Parsers.IPlayerEntityParser _playerEntityParserSR;
	private const string COMMAND_NAME = "/new";

	#endregion

	#region Public Constructors

	public NewCommand(
		IDbService _databaseSR,
		Actions.Abstractions.INewGameAction _newGameSR,
		Commands.Parsers.IPlayerEntityParser _playerEntityParserSR)
	{
		this._databaseSR = _databaseSR;
		this._newGameSR = _newGameSR;
		this._playerEntityParserSR = _playerEntityParserSR;
		Model = new NewCommandData();
	}

	#endregion

	#region Internal Properties

	internal NewCommandData Model { get; set; }

	#endregion

	#region Internal Methods

	internal override async Task<AbstractCommand> ParseMessageAsync()
	{
		Model.Command = Message.Text;

		// Model.Command has already been set from the raw text, even when this check rejects the
		// message and null is returned instead of this.
		if (Message.GetCommandName(COMMAND_NAME) == null
			|| Message.Entities == null
			|| Message.Text == null)
		{
			return null;
		}

		Model.ChatId = Message.Chat.Id;
		Model.TopicId = Message.GetTopicId();

		// More than one mention switches to side registration, where player 1 is read from the
		// entities instead of being the sender. Example: '/new @a @b 3:1' has two mentions, so
		// player 1 is parsed with index 1 and player 2 with index 2.
		var isSideRegistration =
			Message.Entities.Count(e => e.Type == Telegram.Bot.Types.Enums.MessageEntityType.TextMention ||
										e.Type == Telegram.Bot.Types.Enums.MessageEntityType.Mention) > 1;
		if (!isSideRegistration && Message.From != null)
		{
			_playerEntityParserSR.TryParseHandType(Message, out var handType);
			// The sender's hand is looked up or created in this chat with the parsed hand type and
			// marked confirmed; the mention path below never sets IsConfirmed1.
			Model.Hand1 = await Message.From
				.GetOrCreatePlayerHandAsync(
					_databaseSR,
					handType,
					Model.ChatId.Value);
			Model.IsConfirmed1 = true;
		}
		else if (isSideRegistration)
		{
			// Hand 1 stays unset when this parser returns null, and also when there is at most one
			// mention and the message has no sender.
			var player1 = await _playerEntityParserSR.ParsePlayerAsync(Message, 1);
			if (player1 != null)
			{
				Model.Hand1 = player1;
			}
		}

		// Player 2 is the entity right after player 1: index 1 when the sender is player 1, index
		// 2 in side registration.
		var player2EntityNumber = isSideRegistration ? 2 : 1;
		// Needs the second player's entity.
		if (Message.Entities.Length > player2EntityNumber)
		{			
			var player2 = await _playerEntityParserSR.ParsePlayerAsync(Message, player2EntityNumber);
			if (player2 != null)
			{
				Model.Hand2 = player2;
			}
		}

		// The score is read only from the text after player 2's entity ends. Example: in '/new
		// @bob 3:1' with @bob at offset 5 and length 4, parsing starts at index 9 and sees ' 3:1'.
		// With no entity at that index the scores stay unset.
		if (Message.Entities.Length > player2EntityNumber &&
			ScoreParser.TryParseScoreValue(
				Message.Text[(Message.Entities[player2EntityNumber].Offset + Message.Entities[player2EntityNumber].Length)..],
				BotSettings.OnlyIntScoreAllowed,
				out var score1,
				out var score2))
		{
			Model.Score1 = score1;
			Model.Score2 = score2;
		}

		return this;
	}

	public override async Task ExecuteAsync(CancellationToken cancellationToken)
	{
		await this.InitializeAction(_newGameSR).RegisterNewGameAsync(Message, Model, cancellationToken);
		LogChatLastMessage = !Actions.ActionsBase.IsRemoveCommandAllowed();
	}    

	#endregion
}
