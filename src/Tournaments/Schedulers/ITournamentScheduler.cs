/*
 * Contract that builds a list of matches from a list of participants.
 */
using ALDENO.DataProviders.Models;

namespace ALDENO.Tournaments.Schedulers;

public interface ITournamentScheduler
{
    List<TournamentMatchModel> GenerateMatches(
        List<TournamentParticipantModel> participants);
}
