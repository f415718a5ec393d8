/*
 * Contract for loading an external tournament from a Uri and for getting a normalized form of such
 * a Uri.
 */
namespace ALDENO.ExternalRatings.Abstractions;

using System;
using System.Threading;
using System.Threading.Tasks;
using ALDENO.ExternalRatings.Models;

public interface IExternalTournamentProvider
{
	Task<ExternalTournament> LoadAsync(Uri uri, CancellationToken cancellationToken);
	Uri GetNormalizedUri(Uri uri);
}
