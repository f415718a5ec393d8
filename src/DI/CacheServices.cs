/*
 * Registers the framework memory cache, plus the cache provider and tournament read cache as
 * singletons with one instance each per container.
 */
using Microsoft.Extensions.DependencyInjection;
using ALDENO.Cache;

namespace ALDENO.DI;

public static class CacheServices
{
    public static IServiceCollection AddCache(this IServiceCollection services)
    {
        services.AddMemoryCache();
        services.AddSingleton<ICacheProvider, CacheProvider>();
        services.AddSingleton<ITournamentReadCache, TournamentReadCache>();
        return services;
    }
}
