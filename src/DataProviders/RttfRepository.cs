/*
 * Keeps the link between local players and RTTF profiles, and keeps the data drawn from RTTF.
 * Linking stores a profile as unconfirmed and refuses one already confirmed by another member.
 * Confirming then matches a code against the unconfirmed members linked to that profile. Unlinking
 * clears every link field. Other methods fill in missing city and birth year, copy RTTF rating
 * values onto stored hands, and find or create an external player for an RTTF user. Linking and
 * get-or-create run inside ExecuteInTransactionAsync; the other methods use one context and a
 * single save.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;
using ALDENO.Types;

namespace ALDENO.DataProviders;

internal class RttfRepository : SqlServicesBase, IRttfRepository
{
    private readonly ILogger<RttfRepository> _logger;

    public RttfRepository(ILoggerFactory loggerFactory, string connectionString, TimeProvider timeProvider)
        : base(loggerFactory, connectionString, timeProvider)
    {
        _logger = loggerFactory.CreateLogger<RttfRepository>();
    }

    /// <summary>
    /// Returns null when the player does not exist. Otherwise it returns the updated entity after
    /// its context has been disposed.
    /// </summary>
    public async Task<PlayerModel?> UpdateRttfProfileAsync(int playerId, int? rttfUserId = null, string? rttfUserName = null, bool? useRttfName = null)
    {
        using var context = GetContext();
        var player = await context.Players.FindAsync(playerId);
        if (player == null)
        {
            return null;
        }

        // Only the given values change.
        if (rttfUserId != null) player.RttfUserId = rttfUserId;
        // A null argument means leave unchanged, so this method cannot clear a value;
        // UnlinkRttfProfileAsync does that.
        if (rttfUserName != null) player.RttfUsername = rttfUserName;
        if (useRttfName != null) player.UseRttfName = useRttfName.Value;
        await context.SaveChangesAsync();
        return player;
    }

    public async Task<PlayerModel?> LinkRttfProfileAsync(int playerId, int rttfUserId, string rttfUserName, int linkedByPlayerId, string city, int? bornYear, CancellationToken cancellationToken = default)
        => await ExecuteInTransactionAsync(async context =>
        {
            // The lambda receives the transaction's context, and every read and write below runs
            // inside that transaction.
            var player = await context.Players.FindAsync([playerId], cancellationToken);
            if (player == null)
            {
                return null;
            }

            // A player who already has a confirmed link must unlink it before linking again; the
            // exception carries the current RTTF id.
            if (player.IsRttfProfileConfirmed && player.RttfUserId != null)
            {
                throw new RttfProfileAlreadyConfirmedException(player.RttfUserId.Value);
            }

            // A profile confirmed by another member can't be linked again; external players made
            // by imports don't count.
            var owner = await context.Players.FirstOrDefaultAsync(p => p.Id != playerId && p.RttfUserId == rttfUserId && p.IsRttfProfileConfirmed && !p.IsExternal, cancellationToken);
            // The conflict exception carries the owner's id and display text for the caller to
            // show.
            if (owner != null)
            {
                throw new RttfProfileConflictException(rttfUserId, owner.Id, owner.ToString(true));
            }

            player.RttfUserId = rttfUserId;
            player.RttfUsername = rttfUserName;
            player.RttfLinkedByPlayerId = linkedByPlayerId;
            player.RttfCity = city;
            player.RttfBornYear = bornYear;
            // A new link always starts unconfirmed. Only ConfirmRttfProfileAsync sets the flag to
            // true.
            player.IsRttfProfileConfirmed = false;
            await context.SaveChangesAsync(cancellationToken);
            return player;
        }, cancellationToken: cancellationToken);

    public async Task<PlayerModel?> UnlinkRttfProfileAsync(int playerId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var player = await context.Players.FindAsync([playerId], cancellationToken);
        if (player == null)
        {
            return null;
        }

        // Every RTTF field is cleared, including the confirmation code. A later confirmation then
        // falls back to the Telegram id.
        player.RttfUserId = null;
        player.RttfUsername = null;
        player.RttfLinkedByPlayerId = null;
        player.RttfConfirmationCode = null;
        player.RttfCity = null;
        player.RttfBornYear = null;
        player.IsRttfProfileConfirmed = false;
        await context.SaveChangesAsync(cancellationToken);
        return player;
    }

    public async Task UpdateRttfCityBornAsync(int playerId, string? city, int? bornYear, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var player = await context.Players.FindAsync([playerId], cancellationToken);
        // Skips the save when the player is missing or both values already match.
        if (player == null || (player.RttfCity == city && player.RttfBornYear == bornYear))
        {
            return;
        }

        player.RttfCity = city;
        player.RttfBornYear = bornYear;
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<(int PlayerId, int RttfUserId)>> GetConfirmedRttfPlayersMissingCityBornAsync(CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Selects confirmed members, not external players, who lack either the city or the birth
        // year, in id order.
        var rows = await context.Players
            .Where(p => p.RttfUserId != null && p.IsRttfProfileConfirmed && !p.IsExternal && (p.RttfCity == null || p.RttfBornYear == null))
            .OrderBy(p => p.Id)
            .Select(p => new { p.Id, RttfUserId = p.RttfUserId!.Value })
            .ToListAsync(cancellationToken);
        // The tuple is built after the query runs, because an expression tree cannot contain a
        // tuple literal.
        return rows.Select(r => (r.Id, r.RttfUserId)).ToList();
    }

    public async Task<HandModel?> UpdateHandAsync(HandModel hand, int? externalTournamentsCount = null)
    {
        using var context = GetContext();
        // The player is included so the returned hand carries it.
        var stored = await context.Hands.Include(h => h.Player).FirstOrDefaultAsync(h => h.Id == hand.Id);
        if (stored == null)
        {
            return null;
        }

        // The rating and qualification come from RTTF for external hands.
        stored.Rating = hand.Rating;
        // Only the rating, the qualification points and, when given, the tournament count are
        // copied; the other fields of the passed hand are ignored.
        stored.QualificationPoints = hand.QualificationPoints;
        if (externalTournamentsCount != null)
        {
            // The count is written both to the stored row and back onto the caller's hand object.
            stored.ExternalTournamentsCount = hand.ExternalTournamentsCount = externalTournamentsCount;
        }

        await context.SaveChangesAsync();
        return stored;
    }

    public async Task<PlayerModel?> ConfirmRttfProfileAsync(int rttfUserId, string confirmation, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Candidates are members linked to this profile and not yet confirmed. The code is
        // compared in memory so the comparison can ignore case.
        var candidates = await context.Players
            .Where(p => p.RttfUserId == rttfUserId && !p.IsExternal && !p.IsRttfProfileConfirmed)
            .ToListAsync(cancellationToken);
        // The code is the one the settings screen shows: the stored code, else the Telegram id.
        var player = candidates.FirstOrDefault(p => string.Equals(p.RttfConfirmationCode ?? p.TelegramUserId?.ToString(), confirmation, StringComparison.OrdinalIgnoreCase));
        // For example, a member with no stored code and Telegram id 12345 matches the confirmation
        // "12345". When no candidate matches, the result is null and nothing is saved.
        if (player == null)
        {
            return null;
        }

        player.IsRttfProfileConfirmed = true;
        await context.SaveChangesAsync(cancellationToken);
        _logger.LogInformation("RTTF profile {rttfUserId} confirmed by player {playerId}.", rttfUserId, player.Id);
        return player;
    }

    public async Task<HandModel> GetOrCreateRttfPlayerHandAsync(int rttfUserId, HandType handType, string name, CancellationToken cancellationToken = default)
        => await ExecuteInTransactionAsync(async context =>
        {
            // A member who confirmed the profile plays in place of the external player.
            var player = await context.Players
                .Where(p => p.RttfUserId == rttfUserId && ((p.IsRttfProfileConfirmed && !p.IsExternal) || p.IsExternal))
                .OrderBy(p => p.IsExternal)
                .FirstOrDefaultAsync(cancellationToken);
            // The condition above keeps external players and confirmed members. Ordering by
            // IsExternal puts false first, so a confirmed member wins over the external row for
            // the same RTTF id.
            if (player == null)
            {
                // The external player is saved here so it has an Id before the hand lookup, all
                // within the same transaction.
                player = new PlayerModel { Name = name, RttfUsername = name, RttfUserId = rttfUserId, IsExternal = true };
                await context.Players.AddAsync(player, cancellationToken);
                await context.SaveChangesAsync(cancellationToken);
            }

            // The player is tracked, so the hand comes back with it.
            return await GetOrCreatePlayerHandAsync(context, player.Id, handType, cancellationToken);
        }, cancellationToken: cancellationToken);
}
