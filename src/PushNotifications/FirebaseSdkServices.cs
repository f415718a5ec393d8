using FirebaseAdmin;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace ALDENO.PushNotifications;

public static class FirebaseSdkServices
{
    /// <summary>
    /// Creates the default app only once per process; a second FirebaseApp.Create for the default
    /// name would throw, so an existing instance is registered instead. A non-empty "Firebase:Endpoint"
    /// sends the app's requests to that scheme, host and port instead of Google's.
    /// </summary>
    public static IServiceCollection ConfigureFirebaseSdk(this IServiceCollection services, IConfiguration configuration)
    {
        if (FirebaseApp.DefaultInstance is null)
        {
            string? endpoint = configuration["Firebase:Endpoint"];
            var firebaseApp = FirebaseApp.Create(new AppOptions
            {
                Credential = GoogleCredential.FromFile(AppDomain.CurrentDomain.BaseDirectory + "firebase-adminsdk-credentials.json"),
                HttpClientFactory = string.IsNullOrEmpty(endpoint) ? new HttpClientFactory() : new EndpointHttpClientFactory(new Uri(endpoint))
            });

            services.AddSingleton(firebaseApp);
        }
        else
        {
            services.AddSingleton(FirebaseApp.DefaultInstance);
        }

        return services;
    }

    /// <summary>
    /// Creates the SDK's HTTP clients with a handler that sends every request to the given endpoint.
    /// </summary>
    private sealed class EndpointHttpClientFactory(Uri endpoint) : HttpClientFactory
    {
        protected override HttpMessageHandler CreateHandler(CreateHttpClientArgs args) =>
            new EndpointHandler(endpoint) { InnerHandler = base.CreateHandler(args) };
    }

    /// <summary>
    /// Replaces the scheme, host and port of each request, keeping its path and query.
    /// </summary>
    private sealed class EndpointHandler(Uri endpoint) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = new UriBuilder(request.RequestUri!) { Scheme = endpoint.Scheme, Host = endpoint.Host, Port = endpoint.Port }.Uri;
            return base.SendAsync(request, cancellationToken);
        }
    }
}
