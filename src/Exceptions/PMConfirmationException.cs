/*
 * Exception for a failed PM confirmation, with a default message, caller text, or caller text plus
 * an inner exception.
 */
using System;

namespace ALDENO.Exceptions;

[Serializable]
public class PMConfirmationException : Exception
{
    public PMConfirmationException() : base("PM confirmation failed")
    {
    }

    public PMConfirmationException(string message) : base(message)
    {
    }

    public PMConfirmationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
