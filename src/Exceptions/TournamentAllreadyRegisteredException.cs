using ALDENO.DataProviders.Models;

namespace ALDENO.Exceptions;

/// <summary>
/// Exception thrown when ALDENO Bot tries to register tournament that already exists in the database
/// </summary>
[Serializable]
public class TournamentAllreadyRegisteredException : Exception {
    /// <summary>
    /// Contains detailed information about an external tournament.
    /// The problem is that there may be some additional tournaments related to an external event beyond those that the bot is aware of.
    /// For example, additional qualifications.
    /// </summary>
    public ExternalTournamentModel Tournament { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TournamentAllreadyRegisteredException"/> class with additional qualification about an external tournament.
    /// </summary>
    /// <param name="tournament">External tournament.</param>
    public TournamentAllreadyRegisteredException(ExternalTournamentModel tournament) {
        // The tournament is kept so callers can handle related events the bot does not know about;
        // the base message is the default one.
        Tournament = tournament;
    }   
}
