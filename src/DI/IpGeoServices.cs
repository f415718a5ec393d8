/*
 * Registers IP geolocation for DI: one method adds the lookup service, the other adds the database
 * updater with a named "IpGeo" HTTP client. Both bind and validate options from the "IpGeo"
 * configuration section.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ALDENO.IpGeo;
using ALDENO.Configuration;

namespace ALDENO.DI;

public static class IpGeoServices
{
    public static IServiceCollection AddIpGeo(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddIpGeoOptions(configuration);
        // TryAddSingleton keeps any IIpGeoLocator that is already registered.
        services.TryAddSingleton<IIpGeoLocator, IpGeoLocator>();
        return services;
    }
    public static IServiceCollection AddIpGeoUpdater(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddIpGeoOptions(configuration);
        services.AddHttpClient("IpGeo", client =>
        {
            // Replaces HttpClient's default 100-second timeout.
            client.Timeout = TimeSpan.FromMinutes(15);
        });

        services.TryAddSingleton<IpGeoDatabaseUpdater>();
        return services;
    }

    private static void AddIpGeoOptions(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddOptions<ALDENO.Configuration.IpGeoOptions>().Bind(configuration.GetSection("IpGeo"))
            .Validate(o => Uri.TryCreate(o.DownloadUrl, UriKind.Absolute, out _)
                           && o.DownloadUrl.EndsWith(".mmdb.gz", StringComparison.OrdinalIgnoreCase),
                "IpGeo: DownloadUrl must be an absolute URL of a .mmdb.gz file.")
            .ValidateOnStart();
    }
}
