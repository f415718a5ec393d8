/*
 * Signal takes a tournament id, a recipient collection and a TournamentChange and returns void, so
 * callers have nothing to await; TournamentChange lists the change kinds.
 */
namespace ALDENO.PushNotifications;

using System.Collections.Generic;

public interface ITournamentRefreshDebouncer
{
	void Signal(int tournamentId, IReadOnlyCollection<int> recipients, TournamentChange change);
}

public enum TournamentChange
{
	MatchCall,
	Score,
	Started,
	Finished,
	Cancelled,
	Participants,
	Settings
}
