/*
 * Exception for an operation on a discarded game; passing a GameModel embeds the game's string
 * form in the message through interpolation.
 */
using System;
using ALDENO.DataProviders.Models;

namespace ALDENO.Exceptions;

[Serializable]
public class GameDiscardedException : Exception
{
    public GameDiscardedException() : base("Game discarded")
    {
    }

    public GameDiscardedException(GameModel game) : base($"Game {game} is discarded")
    {
    }

    public GameDiscardedException(string message) : base(message)
    {
    }

    public GameDiscardedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
