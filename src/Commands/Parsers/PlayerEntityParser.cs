/*
 * Turns mention entities in a Telegram message into player hands, reading the text after each
 * mention to choose a hand type. ParsePlayerAsync reads the type through GetHandType, then looks
 * up or creates the hand in the database; TryParseHandType reads only the type. The default type
 * and the map from type to marker come from BotSettings at construction, and TrySwitchRatingType
 * cycles through that map's keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Types;

namespace ALDENO.Commands.Parsers;

public class PlayerEntityParser : IPlayerEntityParser
{
    private readonly IDbService _database;
    private readonly HandType _defaultHandType;
    private readonly IDictionary<HandType, List<string>> _mapping;
    private readonly ILogger<PlayerEntityParser> _logger;

    public PlayerEntityParser(ILogger<PlayerEntityParser> logger, IDbService database, BotSettings botSettings)
    {
        _database = database;
        _defaultHandType = botSettings.DefaultRatingType;
        _mapping = botSettings.RatingTypeMapping;
        _logger = logger;
    }

    /// <summary>
    /// entityNumber must be a valid index into Entities; only ArgumentOutOfRangeException is caught
    /// and logged, and entity types other than the two mention kinds return null.
    /// </summary>
    public async Task<HandModel?> ParsePlayerAsync(Message message, int entityNumber = 0)
    {
        long chatId = message.Chat.Id;
        if (message.Entities == null || message.Entities.Length == 0 || message.Text == null)
        {
            return null;
        }

        try
        {
            switch (message.Entities[entityNumber].Type)
            {
                // A username mention is resolved by the name taken from the message text.
                case MessageEntityType.Mention:
                    string username = GetUsername(message, entityNumber, out HandType handType);
                    return await _database.GetOrCreatePlayerHandAsync(username, handType);
                // A text mention carries its User, which is resolved together with the chat id.
                case MessageEntityType.TextMention:
                    handType = GetHandType(message, entityNumber);
                    return await message.Entities[entityNumber].User!.GetOrCreatePlayerHandAsync(_database,
                        handType,
                        chatId);
            }
        }
        catch (ArgumentOutOfRangeException error)
        {
            _logger.LogWarning(error, "Unable to parse a player.");
        }

        return null;
    }

    /// <summary>
    /// When false is returned, handType holds the default.
    /// </summary>
    public bool TryParseHandType(Message message, out HandType handType, int entityNumber = 0)
    {
        handType = _defaultHandType;
        if (message.Entities == null || message.Entities?.Length == 0 || message.Text == null)
        {
            return false;
        }

        try
        {
            handType = GetHandType(message, entityNumber);
            return true;
        }
        catch (ArgumentOutOfRangeException error)
        {
            _logger.LogWarning(error, "Unable to parse a player's hand type.");
            return false;
        }
    }

    /// <summary>
    /// Returns false and keeps the original when that type is not a mapping key, no switches are
    /// given, or the text is empty; the match is exact on trimmed text, so switches "*" and text "
    /// * " move Main to the next key.
    /// </summary>
    public bool TrySwitchRatingType(string text, HandType original, IEnumerable<string> switches,
        out HandType updated)
    {
        updated = original;
        if (!_mapping.ContainsKey(original) || switches == null || !switches.Any() || string.IsNullOrEmpty(text))
        {
            return false;
        }

        if (switches.Contains(text.Trim()))
        {
            updated = NextRatingType(original);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Walks the keys up to the original and returns the key after it, wrapping to the first at the
    /// end; with keys Main then Weak, Main gives Weak and Weak gives Main.
    /// </summary>
    private HandType NextRatingType(HandType original)
    {
        var keys = _mapping.Keys;
        using var enumerator = keys.GetEnumerator();

        // Move until we find the original element
        while (enumerator.MoveNext() && enumerator.Current != original)
        {
        }

        // Try to advance to the next element
        if (enumerator.MoveNext())
        {
            return enumerator.Current;
        }

        // If we reach here, original was the last element (or not found), wrap around
        return keys.First();
    }


    /// <summary>
    /// Takes the entity's text span and removes all leading at-signs.
    /// </summary>
    private string GetUsername(Message message, int entityNumber, out HandType handType)
    {
        var currentEntity = message.Entities![entityNumber];
        string username =
            message.Text![currentEntity.Offset..(currentEntity.Offset + currentEntity.Length)];
        handType = GetHandType(message, entityNumber);
        return username.TrimStart('@');
    }

    private HandType GetHandType(Message message, int entityNumber)
    {
        var currentEntity = message.Entities![entityNumber];
        string afterPart;
        if (entityNumber == message.Entities.Length - 1)
        {
            afterPart = message.Text!.Substring(currentEntity.Offset + currentEntity.Length);
            Match regexCheck = Regex.Match(afterPart, @"\d");
            if (regexCheck.Success)
            {
                afterPart = afterPart.Substring(0, regexCheck.Index);
            }
        }
        else
        {
            afterPart = message.Text!.Substring(currentEntity.Offset + currentEntity.Length,
                message.Entities[entityNumber + 1].Offset - currentEntity.Offset - currentEntity.Length);
        }

        if (TryGetHandType(afterPart, _defaultHandType, _mapping, out var handType))
        {
            return handType;
        }

        string username =
            message.Text![currentEntity.Offset..(currentEntity.Offset + currentEntity.Length)];
        throw new ArgumentOutOfRangeException(
            nameof(message),
            $"Unable to parse hand type '{afterPart}' for '{username}'.");
    }

    /// <summary>
    /// The trimmed marker is matched exactly against each mapping's list; empty text, a null
    /// mapping or no match keeps the default, while under the TT mapping "*" selects Weak.
    /// </summary>
    private static bool TryGetHandType(string afterPart, HandType defaultHandType, IDictionary<HandType, List<string>> mapping, out HandType handType)
    {
        handType = defaultHandType;
        afterPart = afterPart.Trim();
        if (afterPart == string.Empty)
        {
            return true;
        }

        if (mapping == null)
        {
            return true;
        }

        foreach (var item in mapping)
        {
            if (item.Value.Contains(afterPart))
            {
                handType = item.Key;
                return true;
            }
        }

        return true;
    }
}
