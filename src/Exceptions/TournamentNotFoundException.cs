/*
 * Exception for a tournament lookup that finds nothing; the int overload names the id, so 3 gives
 * "Tournament 3 not found", and the others use fixed or caller text.
 */
using System;

namespace ALDENO.Exceptions;

[Serializable]
public class TournamentNotFoundException : Exception
{
    public TournamentNotFoundException() : base("Tournament not found")
    {
    }

    public TournamentNotFoundException(int tournamentId) : base($"Tournament {tournamentId} not found")
    {
    }

    public TournamentNotFoundException(string message) : base(message)
    {
    }

    public TournamentNotFoundException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
