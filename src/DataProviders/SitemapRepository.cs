/*
 * Builds a sitemap from two database queries that share one context: the ids of tournaments in
 * registration, active or finished status, and the ids of every venue.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.DataProviders;

internal class SitemapRepository(ILoggerFactory loggerFactory, string connectionString, TimeProvider timeProvider)
	: SqlServicesBase(loggerFactory, connectionString, timeProvider), ISitemapRepository
{
	public async Task<Sitemap> GetSitemapAsync(CancellationToken cancellationToken = default)
	{
		using var context = GetContext();
		// Tournaments in any other status are left out, and sorting by id returns both lists in
		// the same order on each call.
		List<int> tournamentIds = await context.Tournaments
			.Where(t => t.Status == TournamentStatus.Registration || t.Status == TournamentStatus.Active || t.Status == TournamentStatus.Finished)
			.OrderBy(t => t.Id)
			.Select(t => t.Id)
			.ToListAsync(cancellationToken);
		List<int> venueIds = await context.Venues
			.OrderBy(v => v.Id)
			.Select(v => v.Id)
			.ToListAsync(cancellationToken);
		return new Sitemap(tournamentIds, venueIds);
	}
}
