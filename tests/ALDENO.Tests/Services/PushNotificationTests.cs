using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using ALDENO.DataProviders;
using ALDENO.Extensions;
using ALDENO.Notifications;
using ALDENO.PushNotifications;
using ALDENO.Tests.Data;
using FcmStandIn;
using Xunit;

namespace ALDENO.Tests.Services;

public class PushNotificationTests
{
    [Fact]
    public async Task A_push_reaches_fcm_and_an_unregistered_token_turns_inactive()
    {
        int port = FreePort.Next();
        FcmServer fcm = new();
        await fcm.StartAsync(port);
        try
        {
            // The credentials file the app reads: a fresh key, and the token endpoint at the stand-in.
            await File.WriteAllTextAsync(Path.Combine(AppContext.BaseDirectory, "firebase-adminsdk-credentials.json"), JsonSerializer.Serialize(new Dictionary<string, string>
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

            var players = new PlayerRepository(NullLoggerFactory.Instance, TestDatabase.ConnectionString, TimeProvider.System);
            var player = await TestDatabase.AddPlayerAsync("Pushed");
            string live = Guid.NewGuid().ToString("N"), dead = Guid.NewGuid().ToString("N");
            await players.AddFcmTokenAsync(player.Id, live, FcmPlatform.Android, CancellationToken.None);
            await players.AddFcmTokenAsync(player.Id, dead, FcmPlatform.Android, CancellationToken.None);
            fcm.MarkDead(dead);
            var notifications = new PushNotificationService(
                new FcmNotificationService(NullLogger<FcmNotificationService>.Instance, players),
                new TournamentRepository(NullLoggerFactory.Instance, TestDatabase.ConnectionString, TimeProvider.System));

            await notifications.NotifyInactivePlayerAsync(player.Hands[0], isWarning: true, CancellationToken.None);

            var message = Assert.Single(fcm.Messages);
            Assert.Equal(live, message["token"]!.GetValue<string>());
            Assert.Equal(player.GetTranslation().Push_InactiveWarning_Title, message["notification"]!["title"]!.GetValue<string>());
            Assert.Equal([live], (await players.GetFcmTokensAsync(player)).Select(t => t.Token));
        }
        finally
        {
            await fcm.StopAsync();
        }
    }
}
