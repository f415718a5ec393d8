/*
 * Exception for a tournament match lookup that finds nothing; the int overload puts the id in the
 * message, so 12 yields "Tournament match 12 not found".
 */
using System;

namespace ALDENO.Exceptions;

[Serializable]
public class TournamentMatchNotFoundException : Exception
{
    public TournamentMatchNotFoundException() : base("Tournament match not found")
    {
    }

    public TournamentMatchNotFoundException(int id) : base($"Tournament match {id} not found")
    {
    }

    public TournamentMatchNotFoundException(string message) : base(message)
    {
    }

    public TournamentMatchNotFoundException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
