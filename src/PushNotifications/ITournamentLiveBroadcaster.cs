/*
 * Broadcasts one TournamentChange with a long version for a tournament id, without a recipient
 * list.
 */
namespace ALDENO.PushNotifications;

using System.Threading;
using System.Threading.Tasks;

public interface ITournamentLiveBroadcaster
{
	Task BroadcastAsync(
		int tournamentId,
		TournamentChange change,
		long version,
		CancellationToken cancellationToken = default);
}
