/*
 * Exception whose only constructor requires both a message and the wrapped cause.
 */
using System;

namespace ALDENO.Exceptions;

public class ScopeRecreationRequiredException : Exception
{
    public ScopeRecreationRequiredException(string message, Exception innerException) 
        : base(message, innerException)
    {
    }
}
