/*
 * Sends an inactivity warning through the push pipeline to the process-wide FCM server. It then
 * checks both the message that arrives and which of the player's tokens stay registered.
 */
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
        FcmServer fcm = TestFirebase.Server;
        var players = new PlayerRepository(NullLoggerFactory.Instance, TestDatabase.ConnectionString, TimeProvider.System);
        var player = await TestDatabase.AddPlayerAsync("Pushed");
        string live = Guid.NewGuid().ToString("N"), dead = Guid.NewGuid().ToString("N");
        await players.AddFcmTokenAsync(player.Id, live, FcmPlatform.Android, CancellationToken.None);
        await players.AddFcmTokenAsync(player.Id, dead, FcmPlatform.Android, CancellationToken.None);
        // Of the player's two Android tokens, this one is marked dead on the server, so the server
        // treats it as unregistered.
        fcm.MarkDead(dead);
        var notifications = new PushNotificationService(
            new FcmNotificationService(NullLogger<FcmNotificationService>.Instance, players),
            new TournamentRepository(NullLoggerFactory.Instance, TestDatabase.ConnectionString, TimeProvider.System));

        await notifications.NotifyInactivePlayerAsync(player.Hands[0], isWarning: true, CancellationToken.None);

        // The server is shared by every test, so only messages for these two tokens are counted.
        // Exactly one is found, on the live token, and its title is the player's translated
        // warning title.
        var message = Assert.Single(fcm.Messages, m => m["token"]!.GetValue<string>() is var t && (t == live || t == dead));
        Assert.Equal(live, message["token"]!.GetValue<string>());
        Assert.Equal(player.GetTranslation().Push_InactiveWarning_Title, message["notification"]!["title"]!.GetValue<string>());
        // Afterwards only the live token is returned for the player.
        Assert.Equal([live], (await players.GetFcmTokensAsync(player)).Select(t => t.Token));
    }
}
