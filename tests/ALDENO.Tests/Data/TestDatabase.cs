using Microsoft.Extensions.Logging.Abstractions;
using NetTopologySuite.Geometries;
using ALDENO.Configuration;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Tests.Data;

/// <summary>
/// The MariaDB database with the schema applied that .ci/run prepares; ALDENO_TEST_DB overrides the
/// connection string. Tests add their own players and look only at those.
/// </summary>
internal static class TestDatabase
{
    public static string ConnectionString =>
        Environment.GetEnvironmentVariable("ALDENO_TEST_DB") ?? "Server=127.0.0.1;Database=aldeno_test;User=aldeno;Password=aldeno";

    public static TTRatingDB Context() => new(NullLoggerFactory.Instance, ConnectionString, false);

    /// <summary>
    /// Adds a player with a main hand; a hand with the qualification points is rated.
    /// </summary>
    public static async Task<PlayerModel> AddPlayerAsync(string name, int rating = 1000, int games = 0, int qualificationPoints = 0,
        Point? location = null)
    {
        using var context = Context();
        var player = new PlayerModel { Name = name, TelegramUserId = Random.Shared.NextInt64(1, long.MaxValue), Location = location };
        player.Hands.Add(new HandModel
        {
            Player = player,
            HandType = HandType.Main,
            Rating = rating,
            Games = games,
            QualificationPoints = qualificationPoints,
            IsRated = qualificationPoints >= AldenoConfiguration.EloQualificationPoints
        });
        context.Players.Add(player);
        await context.SaveChangesAsync();
        return player;
    }

    public static Point At(double longitude, double latitude) => new(longitude, latitude) { SRID = 4326 };
}
