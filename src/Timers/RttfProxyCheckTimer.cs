/*
 * Checks whether the RTTF site is reachable directly, and switches a static UseProxy flag on or
 * off based on the result. The check runs at startup and every 600 minutes. It probes the base
 * address with the "RTTF" named client, and on a timeout or socket failure it turns the flag on
 * and probes again with "RTTF_Proxy". If the proxy probe also fails, the run throws. A later
 * successful direct probe turns the proxy off again.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using ALDENO.Configuration;
using ALDENO.ExternalRatings.Abstractions;
using ALDENO.Timers.Core;

namespace ALDENO.Timers
{
    public class RttfProxyCheckTimer : TimersBase
    {
        public RttfProxyCheckTimer(IServiceScopeFactory serviceScopeFactory, ILogger<RttfProxyCheckTimer> logger) 
            : base(serviceScopeFactory, logger)
        {
        }

        /// <summary>
        /// Every 10 hours
        /// </summary>
        public override int? IntervalInMinutes => 600;

        public override bool RunOnStart => true;

        internal override async Task InvokeInternalAsync(IServiceProvider serviceProvider, CancellationToken cancellationToken)
        {
            var logger = serviceProvider.GetRequiredService<ILogger<RttfProxyCheckTimer>>();
            var  configuration = serviceProvider.GetRequiredService<RttfConfiguration>();
            var httpClientFactory = serviceProvider.GetRequiredService<IHttpClientFactory>();
            
            // GetAsync does not throw on an HTTP error status, so any response at all counts as
            // the site being reachable.
            var httpClient = GetHttpClient(httpClientFactory, configuration, "RTTF");
            try
            {
                await httpClient.GetAsync(AbstractRttfProvider.BaseUri, cancellationToken);
            }
            catch (Exception exception) when (exception.InnerException is TimeoutException or System.Net.Sockets.SocketException)
            {
                // Only failures whose inner exception is a timeout or socket error reach this
                // path; any other exception propagates out of the run unchanged.
                logger.LogWarning("RTTF site is not accessible, enabling RU proxy.");
                // The flag is static and is set before the proxy probe, so it stays on even when
                // that probe then fails.
                RttfConfiguration.UseProxy = true;
                httpClient = GetHttpClient(httpClientFactory, configuration, "RTTF_Proxy");
                try
                {
                    await httpClient.GetAsync(AbstractRttfProvider.BaseUri, cancellationToken);
                }
                catch (Exception e)
                {
                    logger.LogCritical("Neither RTTF nor RTTF_Proxy is available! Error: {error}", e.Message);
                    // Every proxy failure is rethrown as a TimeoutException that carries the
                    // original message, whatever its type.
                    throw new TimeoutException("Neither RTTF nor RTTF_Proxy is available! \nError: " + e.Message);
                }
                    
                return;
            }
            
            // Reached only after a successful direct probe, so an earlier switch to the proxy is
            // undone here.
            if (RttfConfiguration.UseProxy)
            {
                logger.LogInformation("RTTF site is now accessible, disabling the proxy.");
                RttfConfiguration.UseProxy = false;
            }
        }
        
        private static HttpClient GetHttpClient(IHttpClientFactory httpClientFactory, RttfConfiguration configuration, string name)
        {
            var httpClient = httpClientFactory.CreateClient(name);
            // Each CreateClient call returns a new HttpClient instance, so the timeout is set
            // before that instance sends its first request.
            httpClient.Timeout = configuration.Timeout;
            return httpClient;
        }
    }
}
