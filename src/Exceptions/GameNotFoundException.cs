/*
 * Exception for a game lookup that finds nothing; the int overload names the missing id, so 7
 * gives "Game 7 not found".
 */
using System;

namespace ALDENO.Exceptions;

[Serializable]
public class GameNotFoundException : Exception
{
    public GameNotFoundException() : base("Game not found")
    {
    }

    public GameNotFoundException(int gameId) : base($"Game {gameId} not found")
    {
    }

    public GameNotFoundException(string message) : base(message)
    {
    }

    public GameNotFoundException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
