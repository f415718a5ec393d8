/*
 * Exception for a tournament whose registration date is too old, optionally carrying that date.
 */
using System;

namespace ALDENO.Exceptions;

[Serializable]
public class TournamentExpiredException : Exception
{
    /// <summary>
    /// Only the DateTime constructor sets this, and the other three leave it null.
    /// </summary>
    public DateTime? RegistrationDate { get; } 
    
    public TournamentExpiredException() : base("Tournament registration date too old")
    {
    }

    public TournamentExpiredException(DateTime registrationDate) : base($"Tournament registration date {registrationDate} too old")
    {
        RegistrationDate = registrationDate;
    }
    
    public TournamentExpiredException(string message) : base(message)
    {
    }

    public TournamentExpiredException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
