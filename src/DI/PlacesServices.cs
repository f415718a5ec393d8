using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ALDENO.Configuration;
using ALDENO.Places;

namespace ALDENO.DI;

public static class PlacesServices
{
    public static IServiceCollection AddPlaces(this IServiceCollection services, IConfiguration configuration)
    {
        // A missing "Places" section falls back to a default configuration instead of null.
        var config = configuration.GetSection("Places").Get<PlacesConfiguration>()
            ?? new PlacesConfiguration();
        services.AddSingleton(config);
        services.AddMemoryCache();

        // The value is read once here, so both named clients share the timeout that was in force
        // at registration.
        var timeout = config.RequestTimeout;
        // The catalogue pulls send `Content-Encoding: gzip`, which no HttpClient inflates on
        // its own — nothing else in the codebase needed it, so nothing else asks for it.
        services.AddHttpClient("Places", client => client.Timeout = timeout)
            .ConfigurePrimaryHttpMessageHandler(() => new SocketsHttpHandler
            {
                AllowAutoRedirect = false,
                UseCookies = false,
                AutomaticDecompression = System.Net.DecompressionMethods.All,
            });
        services.AddHttpClient("Nominatim", client =>
        {
            // The trailing slash matters: without it, relative request paths would replace the
            // last segment of the base path.
            client.BaseAddress = new Uri(config.NominatimUrl.TrimEnd('/') + "/");
            client.Timeout = timeout;
            // Nominatim's usage policy requires a meaningful, contactable User-Agent.
            client.DefaultRequestHeaders.UserAgent.ParseAdd(config.NominatimUserAgent);
        });

        services.AddSingleton<IPlaceHttp, PlaceHttp>();
        services.AddSingleton<INominatimClient, NominatimClient>();
        services.AddSingleton<IPlaceHealthMonitor, PlaceHealthMonitor>();
        services.AddSingleton<IPlaceSuggestionService, PlaceSuggestionService>();
        return services;
    }
}
