/*
 * Exception for a chat that cannot be found, identified by an internal number or a Telegram id.
 */
using System;
namespace ALDENO.Exceptions;

[Serializable]
public class ChatNotFoundException : Exception
{
    public ChatNotFoundException() : base("Chat not found")
    {
    }
    public ChatNotFoundException(int chatId) : base($"Chat {chatId} not found")
    {
    }
    
    /// <summary>
    /// A long argument selects this overload, while an int such as 42 selects the chat-number one.
    /// </summary>
    public ChatNotFoundException(long telegramChatId) : base($"Chat with Telegram Id {telegramChatId} not found")
    {
    }
    
    public ChatNotFoundException(string message) : base(message)
    {
    }
    
    public ChatNotFoundException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
