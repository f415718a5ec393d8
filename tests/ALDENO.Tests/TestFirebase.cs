using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ALDENO.PushNotifications;
using ALDENO.Tests.Services;
using FcmStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALDENO.Tests;

/// <summary>
/// The Firebase app is one per process: it is made once, before any test, through the program's
/// own registration, against an FCM stand-in that every test shares.
/// </summary>
internal static class TestFirebase
{
    public static FcmServer Server { get; } = new();

    [ModuleInitializer]
    internal static void Start()
    {
        int port = FreePort.Next();
        Server.StartAsync(port).GetAwaiter().GetResult();
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "firebase-adminsdk-credentials.json"), JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["type"] = "service_account",
            ["project_id"] = "aldeno-local",
            ["private_key_id"] = "local",
            ["private_key"] = RSA.Create(2048).ExportPkcs8PrivateKeyPem(),
            ["client_email"] = "firebase-adminsdk@aldeno-local.iam.gserviceaccount.com",
            ["client_id"] = "0",
            ["token_uri"] = $"http://127.0.0.1:{port}/token"
        }));
        new ServiceCollection().ConfigureFirebaseSdk(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Firebase:Endpoint"] = $"http://127.0.0.1:{port}" }).Build());
    }
}
