using FirebaseAdmin;
using Google.Apis.Auth.OAuth2;
using Microsoft.Extensions.DependencyInjection;

namespace ALDENO.PushNotifications;

public static class FirebaseSdkServices
{
    /// <summary>
    /// Creates the default app only once per process; a second FirebaseApp.Create for the default
    /// name would throw, so an existing instance is registered instead.
    /// </summary>
    public static IServiceCollection ConfigureFirebaseSdk(this IServiceCollection services)
    {
        if (FirebaseApp.DefaultInstance is null)
        {
            var firebaseApp = FirebaseApp.Create(new AppOptions
            {
                Credential = GoogleCredential.FromFile(AppDomain.CurrentDomain.BaseDirectory + "firebase-adminsdk-credentials.json")
            });

            services.AddSingleton(firebaseApp);
        }
        else
        {
            services.AddSingleton(FirebaseApp.DefaultInstance);
        }

        return services;
    }
}
