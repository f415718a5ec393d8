/*
 * Issues and redeems participation tokens that tie a player, tournament and participant to a
 * random string. CreateAsync stamps Used on that participant's unused tokens, then adds a new
 * token, and saves both changes together. RedeemAsync looks a token up by exact value, returns
 * null when it is blank, missing or not active, and otherwise stamps Used before returning the
 * stored ids.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ALDENO.DataProviders.Models;

namespace ALDENO.Tournaments;

/// <summary>
/// SqlServicesBase + ITournamentParticipationTokenService. Each method
/// creates its own context via GetContext() + using-dispose.
/// </summary>
internal class TournamentParticipationTokenService : ALDENO.DataProviders.Abstractions.SqlServicesBase, ITournamentParticipationTokenService
{
    public TournamentParticipationTokenService(
        Microsoft.Extensions.Logging.ILoggerFactory loggerFactory,
        string connectionString,
        System.TimeProvider timeProvider) : base(loggerFactory, connectionString, timeProvider)
    {
    }

    public async Task<string> CreateAsync(int playerId, int tournamentId, int participantId, System.DateTime expires, System.Threading.CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var existing = await context.TournamentParticipationTokens
            .Where(t => t.ParticipantId == participantId && t.Used == null)
            .ToListAsync(cancellationToken);
        // These Used changes go through the same SaveChangesAsync call as the new token's insert.
        foreach (var token in existing)
            token.Used = _now();

        var participationToken = new TournamentParticipationTokenModel
        {
            Token = GenerateToken(),
            Created = _now(),
            Expires = expires,
            PlayerId = playerId,
            TournamentId = tournamentId,
            ParticipantId = participantId,
        };
        context.TournamentParticipationTokens.Add(participationToken);
        await context.SaveChangesAsync(cancellationToken);
        return participationToken.Token;
    }

    public async Task<(int playerId, int tournamentId, int participantId)?> RedeemAsync(string token, System.Threading.CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(token)) return null;

        using var context = GetContext();
        // SingleOrDefaultAsync throws if more than one row has the same token value.
        var tok = await context.TournamentParticipationTokens
            .SingleOrDefaultAsync(t => t.Token == token, cancellationToken);
        if (tok == null || !tok.IsActive) return null;

        // The Used timestamp is saved before the ids are returned.
        tok.Used = _now();
        await context.SaveChangesAsync(cancellationToken);
        return (tok.PlayerId, tok.TournamentId, tok.ParticipantId);
    }

    /// <summary>
    /// 64 random bytes encode to an 88-character Base64 string: 22 four-character groups, with two
    /// padding characters at the end.
    /// </summary>
    private static string GenerateToken()
        => Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(64));
}
