/*
 * Parses hand types and players from a message's entities, selected by an entityNumber that
 * defaults to 0, and switches a rating type from text.
 */
using Telegram.Bot.Types;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Commands.Parsers;

public interface IPlayerEntityParser
{
	bool TryParseHandType(Message message, out HandType handType, int entityNumber = 0);
	Task<HandModel> ParsePlayerAsync(Message message, int entityNumber = 0);
	bool TrySwitchRatingType(string text, HandType original, IEnumerable<string> switches, out HandType updated);
}
