/*
 * Turns Telegram messages, callback queries and inline queries into commands under the bot
 * settings. Only the message path is asynchronous, and inline queries take no player.
 */
using Telegram.Bot.Types;
using ALDENO.Core;
using ALDENO.DataProviders.Models;

namespace ALDENO.Commands.Abstractions;

public interface ICommandBuilder
{
	Task<AbstractCommand> CreateCommandAsync(Message message, PlayerModel player, BotSettings botSettings);
	AbstractCommand CreateCommand(CallbackQuery callbackQuery, PlayerModel player, BotSettings botSettings);
	AbstractCommand CreateCommand(InlineQuery inlineQuery, BotSettings botSettings);
}
