/*
 * Hosts the RTTF site in-process on a free port and builds the bot's parser services against it,
 * with login, timeout and proxy settings pointing at the same address. One instance is shared by
 * every test in the "RTTF" collection.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ALDENO.DataProviders.Models;
using ALDENO.DI;
using Rttf;
using ALDENO.Tests.Services;
using Xunit;

namespace ALDENO.Tests.Rttf;

/// <summary>
/// The RTTF stand-in hosted in-process, and the bot's parser services registered against it.
/// </summary>
public sealed class RttfSiteFixture : IAsyncLifetime
{
    private WebApplication _site = null!;

    public string BaseAddress { get; private set; } = "";

    public ServiceProvider Services { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // The trailing slash lets tests append paths such as "players/101" directly.
        BaseAddress = $"http://localhost:{FreePort.Next()}/";
        _site = await RttfSite.StartAsync(BaseAddress);

        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["RTTF:BaseAddress"] = BaseAddress,
            ["RTTF:Login"] = "aldeno",
            ["RTTF:Password"] = "stand-in",
            ["RTTF:Timeout"] = "00:00:30",
            ["RTTF:Proxy:Address"] = BaseAddress,
        }).Build();
        // Only the parser services are registered, enough for the profile, tournament and inbox
        // tests.
        Services = new ServiceCollection().AddLogging().AddParsers(configuration).BuildServiceProvider();
    }

    /// <summary>
    /// The stand-in's RTTF ids belong to no member but the ones a test links.
    /// </summary>
    public static async Task ReleaseRttfIdsAsync(TTRatingDB context) =>
        await context.Players.Where(p => p.RttfUserId >= 101 && p.RttfUserId <= 104 && !p.IsExternal)
            .ForEachAsync(p => (p.RttfUserId, p.IsRttfProfileConfirmed) = (null, false));

    /// <summary>
    /// The services are disposed before the site they call.
    /// </summary>
    public async Task DisposeAsync()
    {
        await Services.DisposeAsync();
        await _site.DisposeAsync();
    }
}

/// <summary>
/// Binds RttfSiteFixture to the "RTTF" collection, so the site starts once for all the classes
/// marked with it.
/// </summary>
[CollectionDefinition("RTTF")]
public class RttfCollection : ICollectionFixture<RttfSiteFixture>;
