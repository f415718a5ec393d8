/*
 * Sends a tournament registration notice through the real email stack to a local SMTP server, then
 * reads back what it received. The server is started with a temporary folder and stores each
 * received message there as a file. The notification service is assembled by hand from the email
 * sender, a cooldown over an in-memory cache, and repositories over the test database. Calling the
 * notification twice in a row must leave exactly one file, showing that the cooldown held back the
 * second send.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using MimeKit;
using ALDENO.Configuration;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Models;
using ALDENO.Notifications;
using ALDENO.Services;
using ALDENO.Tests.Data;
using ALDENO.Tournaments;
using ALDENO.Types;
using SmtpStandIn;
using Xunit;

namespace ALDENO.Tests.Services;

public class EmailNotificationTests
{
    [Fact]
    public async Task A_registration_mail_reaches_the_smtp_server_once_per_cooldown()
    {
        int port = FreePort.Next();
        string folder = Directory.CreateTempSubdirectory("aldeno-mail").FullName;
        SmtpServer smtp = new();
        smtp.Start(port, folder);
        try
        {
            var configuration = new AldenoConfiguration();
            // The port and credentials point the sender at the local server, and
            // SecureSocketOptions.None opens no TLS on the connection.
            var sender = new EmailSender(new EmailConfiguration { SmtpPort = port, SmtpUser = "aldeno", SmtpPassword = "aldeno", Sender = "bot@aldeno.local", SecureSocketOptions = MailKit.Security.SecureSocketOptions.None }, NullLogger<EmailSender>.Instance);
            var notifications = new EmailNotificationService(
                new EmailService(sender, configuration),
                new EmailCooldownService(new MemoryCache(new MemoryCacheOptions()), TimeProvider.System),
                new PlayerRepository(NullLoggerFactory.Instance, TestDatabase.ConnectionString, TimeProvider.System),
                new TournamentRepository(NullLoggerFactory.Instance, TestDatabase.ConnectionString, TimeProvider.System),
                new TournamentParticipationTokenService(NullLoggerFactory.Instance, TestDatabase.ConnectionString, TimeProvider.System),
                configuration,
                TimeProvider.System);
            var player = await TestDatabase.AddPlayerAsync("Mailed");
            var tournament = new TournamentModel { Name = "Autumn Cup", OrganizerId = player.Id, Status = TournamentStatus.Registration };
            using (var context = TestDatabase.Context())
            {
                // Attaching before the edits lets the change tracker record Email and
                // IsEmailVerified as modified. SaveChangesAsync then writes them together with the
                // new tournament.
                context.Players.Attach(player);
                player.Email = $"player{player.Id}@aldeno.local";
                player.IsEmailVerified = true;
                context.Tournaments.Add(tournament);
                await context.SaveChangesAsync();
            }

            await notifications.NotifyTournamentRegisteredAsync(tournament.Id, 0, player.Id, CancellationToken.None);
            await notifications.NotifyTournamentRegisteredAsync(tournament.Id, 0, player.Id, CancellationToken.None);

            // The single stored message goes to the player's address and names the tournament,
            // with a link to its page.
            var message = MimeMessage.Load(Assert.Single(Directory.GetFiles(folder)));
            Assert.Equal(player.Email, message.To.Mailboxes.Single().Address);
            Assert.Contains("Autumn Cup", message.HtmlBody);
            Assert.Contains(configuration.TournamentPageUrl(tournament.Id), message.HtmlBody);
        }
        finally
        {
            // Stopping in finally frees the port and the server even when an assertion fails.
            smtp.Stop();
        }
    }
}
