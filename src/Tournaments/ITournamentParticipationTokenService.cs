namespace ALDENO.Tournaments;

using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Creates a string token for a player, tournament and participant with an expiry, and redeems a
/// token back to those three ids; RedeemAsync returns a nullable tuple, so callers check HasValue
/// before reading it.
/// </summary>
public interface ITournamentParticipationTokenService
{
	Task<string> CreateAsync(int playerId, int tournamentId, int participantId, DateTime expires, CancellationToken cancellationToken = default);
	Task<(int playerId, int tournamentId, int participantId)?> RedeemAsync(string token, CancellationToken cancellationToken = default);
}
