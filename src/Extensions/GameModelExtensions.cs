/*
 * Finds games by the chat, topic and message ids in TelegramIds, and derives simple status checks
 * from a game's fields.
 */
using Microsoft.EntityFrameworkCore;
using ALDENO.Configuration;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Extensions;

public static class GameModelExtensions
{
    /// <summary>
    /// Synchronous lookup; a null MessageId returns null without running the query. The chat id is
    /// read through the Chat navigation, so games with no Chat never match.
    /// </summary>
    public static GameModel? FirstOrDefault(this IQueryable<GameModel> games, TelegramIds confirmationIds)
    {
        if (confirmationIds.MessageId == null)
        {
            return null;
        }

        return games.FirstOrDefault(g => g.Chat != null && g.Chat.TelegramChatId == confirmationIds.ChatId
                                                        && g.TelegramTopicId == confirmationIds.TopicId 
                                                        && g.TelegramMessageId == confirmationIds.MessageId);
    }

    /// <summary>
    /// Same match as FirstOrDefault, but EF Core's SingleOrDefaultAsync throws if more than one
    /// game matches.
    /// </summary>
    public static async Task<GameModel?> SingleOrDefaultAsync(this IQueryable<GameModel> games, TelegramIds confirmationIds)
    {
        if (confirmationIds.MessageId == null)
        {
            return null;
        }
        
        return await games.SingleOrDefaultAsync(g => g.Chat != null && g.Chat.TelegramChatId == confirmationIds.ChatId 
                                                     && g.TelegramTopicId == confirmationIds.TopicId
                                                     && g.TelegramMessageId == confirmationIds.MessageId);
    }
    
    /// <summary>
    /// Filter only, without the null-MessageId guard of the lookups above.
    /// </summary>
    public static IQueryable<GameModel> With(this IQueryable<GameModel> games, TelegramIds confirmationIds)
    {
        return games.Where(g => g.Chat != null && g.Chat.TelegramChatId == confirmationIds.ChatId 
                                               && g.TelegramTopicId == confirmationIds.TopicId
                                               && g.TelegramMessageId == confirmationIds.MessageId);
    }

    public static bool IsDiscarded(this GameModel game)
    {
        return game.DiscardedById != null;
    }

    /// <summary>
    /// A game counts as confirmed only when both confirmation flags are set.
    /// </summary>
    public static bool IsConfirmed(this GameModel game)
    {
        return game.IsConfirmed1 && game.IsConfirmed2;
    }

    /// <summary>
    /// Strict comparison of SubmitDate against UTC now. With a ten-minute ConfirmTimeout, a game
    /// submitted twelve minutes earlier is expired, and one submitted exactly ten minutes earlier
    /// is not.
    /// </summary>
    public static bool IsExpired(this GameModel game, AldenoConfiguration aldenoConfiguration)
    {
        return DateTime.UtcNow - game.SubmitDate > aldenoConfiguration.ConfirmTimeout;
    }
}
