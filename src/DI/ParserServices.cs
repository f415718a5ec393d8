using AngleSharp.Html.Parser;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using System;
using System.Net;
using System.Net.Http;
using ALDENO.Configuration;
using ALDENO.ExternalRatings;
using ALDENO.ExternalRatings.Abstractions;

namespace ALDENO.DI
{
    /// <summary>
    /// Provides extension methods for registering external rating services and HTTP clients for table tennis data
    /// providers in an ASP.NET Core application.
    /// </summary>
    /// <remarks>Use these methods to configure dependency injection for RTTF profile and tournament providers,
    /// HTML parsing, rating conversion, and HttpClient instances with and without a proxy. This simplifies
    /// integration of external data sources and ensures consistent configuration throughout the application. All
    /// registration methods are designed to be used during application startup.</remarks>
    public static class ParserServices
    {
        /// <summary>
        /// Registers services required for table tennis data parsing and provider integration with the ASP.NET Core
        /// dependency injection container.
        /// </summary>
        /// <remarks>This method adds scoped services for external profile and tournament providers,
        /// registers an HTML parser and rating converter as singletons, and configures HTTP clients for RTTF
        /// integration, one of them using the configured proxy and credentials. Use this method during application startup to ensure
        /// all required dependencies for table tennis data parsing are available throughout the application's
        /// lifetime.</remarks>
        /// <param name="services">The service collection to which the parsing services will be added.</param>
        /// <param name="configuration">The application configuration containing the 'RTTF' section.</param>
        /// <returns>The same IServiceCollection instance, enabling further chaining of service registrations.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the 'RTTF' configuration section is missing or cannot be loaded as RttfConfiguration.</exception>
        /// <exception cref="ArgumentNullException">Thrown if the RTTF configuration has no proxy settings.</exception>
        public static IServiceCollection AddParsers(this IServiceCollection services, IConfiguration configuration)
        {
            // The providers are scoped, but RttfProvider below is a singleton, so it must not
            // depend on them.
            services.AddScoped<IExternalProfileProvider, RttfProfiles>();
            services.AddScoped<IExternalTournamentProvider, RttfTournaments>();
            services.AddSingleton<IHtmlParser, HtmlParser>();
            services.AddSingleton<IRatingConverter, RttfRatingConverter>();
            services.AddSingleton<AbstractRttfProvider, RttfProvider>();

            // Register RTTF configuration section.
            var rttfSection = configuration.GetSection("RTTF");
            // As with e-mail, Configure backs IOptions<RttfConfiguration>, and the object bound
            // below is a fixed snapshot registered as a singleton.
            services.Configure<RttfConfiguration>(rttfSection);
            // Get returns null for a missing or empty "RTTF" section, which throws at startup.
            var rttfConfiguration = rttfSection.Get<RttfConfiguration>()
                ?? throw new InvalidOperationException("Configuration section 'RTTF' is missing or invalid.");
            services.AddSingleton(rttfConfiguration);
            // Like the proxy flag, the site's address is static: the parsers build links from it.
            AbstractRttfProvider.BaseUri = new Uri(rttfConfiguration.BaseAddress);

            // Configure HttpClient with the proxy from RTTF configuration.
            ArgumentNullException.ThrowIfNull(rttfConfiguration.Proxy);
            // The factory runs whenever IHttpClientFactory builds a new primary handler, which
            // happens again after each handler lifetime expires. A malformed Proxy.Address throws
            // UriFormatException at that point, not during registration.
            services.AddHttpClient("RTTF_Proxy").ConfigurePrimaryHttpMessageHandler(() =>
            {
                // BypassProxyOnLocal = false sends even local addresses through the proxy. The
                // proxy credentials come from configuration.
                var handler = new HttpClientHandler
                {
                    Proxy = new WebProxy
                    {
                        Address = new Uri(rttfConfiguration.Proxy.Address),
                        BypassProxyOnLocal = false,
                        Credentials = new NetworkCredential(
                            rttfConfiguration.Proxy.Username,
                            rttfConfiguration.Proxy.Password)
                    },
                    UseProxy = true
                };
                return handler;
            });
            // Named "RTTF", this client uses the default handler with no explicit proxy. Consumers
            // choose between the two clients by name.
            services.AddHttpClient("RTTF"); // Default client without proxy

            return services;
        }
    }
}
