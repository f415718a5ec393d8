/*
 * Exception for a failed game confirmation, with a default message or caller-supplied text and an
 * optional inner exception.
 */
using System;

namespace ALDENO.Exceptions;

[Serializable]
public class GameConfirmationException : Exception
{
    public GameConfirmationException() : base("Game confirmation failed")
    {
    }

    public GameConfirmationException(string message) : base(message)
    {
    }

    public GameConfirmationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
