/*
 * Builds a chat link or a public t.me URL from a Telegram chat.
 */
using Telegram.Bot.Types;
using ALDENO.Helpers;

namespace ALDENO.Extensions;

public static class ChatExtensions
{
    public static string? CreateChatLink(this Chat chat)
    {
        return Helper.CreateChatLink(GetChatUrl(chat), chat.Title);
    }

    public static string? GetChatUrl(this Chat chat)
    {
        // A chat without a username has no public URL, so this returns null.
        if (chat.Username == null)
        {
            return null;
        }

        return $"https://t.me/{chat.Username}";
    }
}
