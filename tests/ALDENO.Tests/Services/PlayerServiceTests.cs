/*
 * Exercises merging in PlayerService over the test database. The service is built by hand from a
 * player repository and a database service, and is held in a field used by both tests.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using ALDENO.Configuration;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;
using ALDENO.Services;
using ALDENO.Tests.Data;
using Xunit;

namespace ALDENO.Tests.Services;

public class PlayerServiceTests
{
    private readonly PlayerService _players = new(
        new PlayerRepository(NullLoggerFactory.Instance, TestDatabase.ConnectionString, TimeProvider.System),
        new DbService(NullLoggerFactory.Instance, TestDatabase.ConnectionString, new AldenoConfiguration(), TimeProvider.System));

    [Fact]
    public async Task Merge_by_id_keeps_the_destination_with_the_chosen_fields()
    {
        var source = await TestDatabase.AddPlayerAsync("Source name");
        var destination = await TestDatabase.AddPlayerAsync("Destination name");

        // The dictionary picks which fields come from the source. Only Name is chosen, so the
        // result keeps the destination id with the source name, and the source row is deleted.
        var merged = await _players.MergePlayersByIdAsync(source.Id, destination.Id,
            new Dictionary<string, bool> { [nameof(PlayerModel.Name)] = true }, CancellationToken.None);

        Assert.Equal((destination.Id, "Source name"), (merged.Id, merged.Name));
        using var context = TestDatabase.Context();
        Assert.False(await context.Players.AnyAsync(p => p.Id == source.Id));
    }

    [Fact]
    public async Task Merge_preview_names_the_missing_player()
    {
        var player = await TestDatabase.AddPlayerAsync("Alone");

        var exception = await Assert.ThrowsAsync<PlayerNotFoundException>(
            () => _players.PreviewMergeAsync(player.Id, int.MaxValue, CancellationToken.None));

        Assert.Equal(int.MaxValue, exception.PlayerId);
    }
}
