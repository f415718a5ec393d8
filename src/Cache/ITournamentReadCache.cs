/*
 * Caches tournaments by id, loading them through the supplied loader, and Invalidate drops one
 * tournament.
 */
using ALDENO.DataProviders.Models;

namespace ALDENO.Cache;

public interface ITournamentReadCache
{
	Task<TournamentModel> GetOrLoadAsync(
		int tournamentId,
		TournamentIncludeFlags flags,
		Func<Task<TournamentModel>> loader);

	void Invalidate(int tournamentId);
}

/// <summary>
/// Flags combine bitwise, so Participants | Rounds is 1 | 4 = 5.
/// </summary>
[Flags]
public enum TournamentIncludeFlags
{
	None         = 0,
	Participants = 1 << 0,
	Matches      = 1 << 1,
	Rounds       = 1 << 2
}
