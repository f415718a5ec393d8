using System.Net;

namespace ALDENO.Services.Abstractions;

/// <summary>
/// Resolves a country (ISO 3166-1 alpha-2) for a player.
/// </summary>
public interface IPlayerCountryResolver
{
	/// <summary>
	/// Resolves the player's country code. <paramref name="clientAddress"/> is null
	/// when there is no current request.
	/// </summary>
	Task<string?> ResolveAsync(int playerId, IPAddress? clientAddress, CancellationToken cancellationToken = default);
}
