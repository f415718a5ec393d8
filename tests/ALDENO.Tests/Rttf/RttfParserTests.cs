/*
 * Parses RTTF profile and tournament pages and the message inbox from the fixture's site, using
 * the parser services the fixture registers. Profiles are loaded by URL and by id. Tournaments are
 * loaded through IExternalTournamentProvider, and the inbox through the provider's logged-in page
 * fetch.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using ALDENO.ExternalRatings;
using ALDENO.ExternalRatings.Abstractions;
using ALDENO.ExternalRatings.Models;
using ALDENO.Types;
using TournamentStatus = ALDENO.ExternalRatings.Models.TournamentStatus;
using Xunit;

namespace ALDENO.Tests.Rttf;

[Collection("RTTF")]
public class RttfParserTests(RttfSiteFixture site)
{
    /// <summary>
    /// Only the loading members are used here, so the database and repository are passed as null.
    /// </summary>
    private RttfProfiles Profiles() => new(NullLogger<RttfProfiles>.Instance, null!, null!,
        site.Services.GetRequiredService<IRatingConverter>(), site.Services.GetRequiredService<AbstractRttfProvider>());

    [Fact]
    public async Task Profile_loads_with_city_born_year_and_both_hands()
    {
        // Loaded by a full URL on the site's address.
        var (profile, error) = await Profiles().TryLoadProfileAsync(site.BaseAddress + "players/101", CancellationToken.None);

        Assert.Equal(LoadProfileError.None, error);
        Assert.Equal(("Иванов Иван Петрович", "Москва", 1985), (profile!.Name, profile.City, profile.BornYear));
        var main = profile.RatingInfo[HandType.Main];
        // The main hand's rating, tournaments, games and wins come straight from the profile page.
        Assert.Equal((612, 24, 1310, 700), (main.Rating, main.Tournaments, main.Games, main.Wins));
        Assert.Equal(new DateTime(2026, 5, 12), main.LatestTournamentDate);
        // The weak hand's rating is read separately.
        Assert.Equal(380, profile.RatingInfo[HandType.Weak].Rating);
    }

    [Fact]
    public async Task Missing_profile_is_an_incorrect_id()
    {
        // Loaded by id; a missing player gives no profile and an IncorrectId error.
        var (profile, error) = await Profiles().TryLoadProfileAsync(999, CancellationToken.None);

        Assert.Null(profile);
        Assert.Equal(LoadProfileError.IncorrectId, error);
        var provider = site.Services.GetRequiredService<AbstractRttfProvider>();
        // A direct fetch of a missing page throws with the 404 status instead of returning a page.
        var exception = await Assert.ThrowsAsync<HttpRequestException>(() => provider.GetAuthenticatedPageAsync(new Uri(site.BaseAddress + "tournaments/1"), CancellationToken.None));
        Assert.Equal(HttpStatusCode.NotFound, exception.StatusCode);
    }

    [Fact]
    public async Task Tournament_loads_with_games_walkovers_and_converted_ratings()
    {
        var tournaments = site.Services.CreateScope().ServiceProvider.GetRequiredService<IExternalTournamentProvider>();

        var tournament = await tournaments.LoadAsync(new Uri(site.BaseAddress + "tournaments/5001?tab=games"), CancellationToken.None);

        // The ?tab=games query is dropped from the tournament's stored URI.
        Assert.Equal(new Uri(site.BaseAddress + "tournaments/5001"), tournament.Uri);
        Assert.Equal(("Весенний кубок", new DateTime(2026, 5, 12), TournamentStatus.Completed), (tournament.Name, tournament.Date, tournament.Status));
        Assert.Equal((5, 4), (tournament.GamesCount, tournament.PlayersCount));
        Assert.Equal(new RttfGame(101, "Иванов Иван Петрович", HandType.Main, 102, "Петров Пётр", HandType.Main, 3, 1), tournament.Games[0]);
        // The fifth game is a walkover, so both of its scores are null.
        Assert.Equal((104, 102, (int?)null, (int?)null), (tournament.Games[4].Player1RttfId, tournament.Games[4].Player2RttfId, tournament.Games[4].Score1, tournament.Games[4].Score2));
        // Player ratings are stored converted, not as the raw 612 shown on the profile.
        Assert.Equal(new RttfRatingConverter().Convert(612), tournament.PlayerRatings[101]);
        // Tournament 5002's first game is played with a weak hand.
        Assert.Equal(HandType.Weak, (await tournaments.LoadAsync(new Uri(site.BaseAddress + "tournaments/5002"), CancellationToken.None)).Games[0].Player1HandType);
        // A URI on a host other than RTTF's cannot be normalized.
        Assert.Throws<ArgumentException>(() => tournaments.GetNormalizedUri(new Uri("https://example.org/tournaments/5001")));
    }

    [Fact]
    public async Task Messages_pages_are_read_after_logging_in()
    {
        using var http = new HttpClient();
        // Puts a message from RTTF user 103 into the inbox before it is read.
        await http.PostAsync(site.BaseAddress + "stand-in/messages", new FormUrlEncodedContent(new Dictionary<string, string> { ["from"] = "103", ["text"] = "code 42" }));
        var provider = site.Services.GetRequiredService<AbstractRttfProvider>();

        using var inbox = await provider.GetAuthenticatedPageAsync(AbstractRttfProvider.MessagesUri, CancellationToken.None);

        // The newest unread message links back to its sender's id.
        Assert.Contains("userID=103", inbox.QuerySelector("#messages > div.last.new")!.GetAttribute("onclick"));
    }
}
