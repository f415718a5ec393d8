/*
 * Checks that a linked RTTF profile becomes confirmed only after the linked RTTF user sends a
 * message containing the player's Telegram id to the account the provider logs in with.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using ALDENO.Configuration;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Models;
using ALDENO.ExternalRatings;
using ALDENO.ExternalRatings.Abstractions;
using ALDENO.Tests.Data;
using Xunit;

namespace ALDENO.Tests.Rttf;

[Collection("RTTF")]
public class RttfLinkTests(RttfSiteFixture site)
{
    [Fact]
    public async Task Link_is_confirmed_by_the_code_the_player_sends_on_rttf()
    {
        var player = new PlayerModel { TelegramUserId = 8_000_000 + Random.Shared.Next(1_000_000), Name = "Anna" };
        await using (var context = TestDatabase.Context())
        {
            // Releases RTTF ids so that 103 is not already held by another member.
            await RttfSiteFixture.ReleaseRttfIdsAsync(context);
            context.Players.Add(player);
            await context.SaveChangesAsync();
        }

        var repository = new RttfRepository(NullLoggerFactory.Instance, TestDatabase.ConnectionString, TimeProvider.System);
        var database = new DbService(NullLoggerFactory.Instance, TestDatabase.ConnectionString, new AldenoConfiguration(), TimeProvider.System);
        var profiles = new RttfProfiles(NullLogger<RttfProfiles>.Instance, database, repository, new RttfRatingConverter(),
            site.Services.GetRequiredService<AbstractRttfProvider>());
        var linked = await repository.LinkRttfProfileAsync(player.Id, 103, "Сидорова Анна", player.Id, "Москва", null);
        // Right after linking there is no message yet, so the profile is unconfirmed.
        Assert.False((await profiles.CheckConfirmationAsync(linked!, CancellationToken.None)).IsRttfProfileConfirmed);

        using var http = new HttpClient();
        // The id is sent wrapped in «» with a trailing dot, so the check must find it inside other
        // text.
        await http.PostAsync(site.BaseAddress + "stand-in/messages", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["from"] = "103",
            ["text"] = $"«{player.TelegramUserId}»."
        }));

        Assert.True((await profiles.CheckConfirmationAsync(linked!, CancellationToken.None)).IsRttfProfileConfirmed);
    }
}
