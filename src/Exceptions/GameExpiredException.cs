/*
 * Exception for a game whose confirmation time has run out; the GameModel overload puts the game's
 * string form into the message, and the other overloads take fixed or caller text.
 */
using System;
using ALDENO.DataProviders.Models;

namespace ALDENO.Exceptions;

[Serializable]
public class GameExpiredException : Exception
{
    public GameExpiredException() : base("Game confirmation time is expired")
    {
    }

    public GameExpiredException(GameModel game) : base($"Game {game} confirmation time is expired")
    {
    }

    public GameExpiredException(string message) : base(message)
    {
    }

    public GameExpiredException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
