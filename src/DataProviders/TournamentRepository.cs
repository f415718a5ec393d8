/*
 * Reads and writes tournaments, participants, co-organizers and matches through EF Core. Most
 * methods open one context, and multi-step writes run in ExecuteInTransactionAsync and then reload
 * through the untracked query helpers. Participants are soft-removed by stamping RemovedAt, and
 * every active-participant filter checks that field. Writes to a tournament go through
 * ApplyTournamentAsync, which keeps the stored recap and raises Version. Match creation goes
 * through the schedulers: GenerateScheduleAsync builds the first stage, and BuildSecondStageAsync
 * adds the finals once all group matches are decided. FinishTournamentAsync turns the standings
 * into placements and rating deltas.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Pagination;
using ALDENO.Tournaments;
using ALDENO.Tournaments.Schedulers;
using ALDENO.Types;

namespace ALDENO.DataProviders;

/// <summary>
/// Tournaments, their participants, co-organizers and matches in the database; schedules are built
/// by the tournament schedulers and standings by <see cref="TournamentStandingsCalculator"/>.
/// Models are returned untracked; updates copy the given model's values onto the stored row.
/// </summary>
internal class TournamentRepository : SqlServicesBase, ITournamentRepository
{
    private readonly ILogger<TournamentRepository> _logger;

    public TournamentRepository(ILoggerFactory loggerFactory, string connectionString, TimeProvider timeProvider)
        : base(loggerFactory, connectionString, timeProvider)
    {
        _logger = loggerFactory.CreateLogger<TournamentRepository>();
    }

    /// <summary>
    /// Any status other than these three counts as open, including Scheduled, Called, Active and
    /// InProgress. BuildSecondStageAsync waits until no group match is open.
    /// </summary>
    private static bool IsOpen(TournamentMatchStatus status) =>
        status is not (TournamentMatchStatus.Completed or TournamentMatchStatus.Walkover or TournamentMatchStatus.Cancelled);

    /// <summary>
    /// Participants in a match with one of these statuses are treated as busy by
    /// GetNextMatchToCallAsync. SetTablesCountAsync uses the same three statuses inline in its
    /// query.
    /// </summary>
    private static bool IsLiveOnTable(TournamentMatchStatus status) =>
        status is TournamentMatchStatus.Called or TournamentMatchStatus.Active or TournamentMatchStatus.InProgress;

    /// <summary>
    /// Chat, organizer, venue and co-organizers are always loaded, and the collections only on
    /// request. AsSplitQuery sends each collection include as its own SQL statement, so
    /// participants, hands and matches do not multiply each other's rows.
    /// </summary>
    private static IQueryable<TournamentModel> QueryTournaments(TTRatingDB context, bool includeParticipants, bool includeMatches, bool includeRounds)
    {
        IQueryable<TournamentModel> query = context.Tournaments
            .Include(t => t.Chat)
            .Include(t => t.Organizer)
            .Include(t => t.Venue)
            .Include(t => t.CoOrganizers).ThenInclude(c => c.Player);
        if (includeParticipants)
        {
            query = query.Include(t => t.Participants).ThenInclude(p => p.Player).ThenInclude(p => p.Hands);
        }
        if (includeMatches)
        {
            query = query.Include(t => t.Matches);
        }
        if (includeRounds)
        {
            query = query.Include(t => t.Rounds);
        }
        return query.AsSplitQuery();
    }

    /// <summary>
    /// Identity resolution makes a player who appears in many matches one shared object even though
    /// the rows are untracked.
    /// </summary>
    private static IQueryable<TournamentMatchModel> QueryMatches(TTRatingDB context) =>
        context.TournamentMatches
            .Include(m => m.Participant1).ThenInclude(p => p!.Player)
            .Include(m => m.Participant2).ThenInclude(p => p!.Player)
            .Include(m => m.Game)
            .AsNoTrackingWithIdentityResolution();

    /// <summary>Great-circle distance in whole meters between two longitude/latitude points.</summary>
    private static double DistanceMeters(Point a, Point b)
    {
        // Mean Earth radius in meters.
        const double earthRadius = 6371008.8;
        double ToRadians(double degrees) => degrees * Math.PI / 180;
        // X is the longitude and Y the latitude, both in degrees.
        var dLat = ToRadians(b.Y - a.Y);
        var dLon = ToRadians(b.X - a.X);
        var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
            + Math.Cos(ToRadians(a.Y)) * Math.Cos(ToRadians(b.Y)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        // This is the haversine formula. Min(1, …) keeps a rounding excess above 1 from making
        // Asin return NaN. Example: points one degree of latitude apart give h ≈ 7.615e-5 and √h ≈
        // 0.0087266, so the result is 2 × 6371008.8 × 0.0087266 ≈ 111195 m.
        return Math.Round(2 * earthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h))));
    }

    private static void SetDistance(TournamentModel tournament, Point? searchFrom)
    {
        // Without a search point or a venue location, DistanceMeters is left as loaded.
        if (searchFrom != null && tournament.Venue?.Location is { } location)
        {
            tournament.DistanceMeters = DistanceMeters(location, searchFrom);
        }
    }

    public async Task<TournamentModel> CreateTournamentAsync(TournamentModel model, CancellationToken cancellationToken = default)
    {
        // The navigations are cleared so the Add below inserts only the tournament row; any
        // attached organizer, chat or venue would otherwise be added as new rows. This changes the
        // caller's model.
        using var context = GetContext();
        // Only the tournament row is inserted; referenced rows already exist.
        model.Organizer = null;
        model.Chat = null;
        model.Venue = null;
        var now = _now();
        // A creation time the caller already set is kept, and UpdatedAt always takes the current
        // time.
        model.CreatedAt = model.CreatedAt == default ? now : model.CreatedAt;
        model.UpdatedAt = now;
        context.Tournaments.Add(model);
        await context.SaveChangesAsync(cancellationToken);
        // The row is reloaded to return it with its related rows; it was just inserted, so the
        // result is not null.
        return (await GetTournamentAsync(model.Id, cancellationToken: cancellationToken))!;
    }

    public async Task<TournamentModel?> GetTournamentAsync(int tournamentId, bool includeParticipants = false, bool includeMatches = false, bool includeRounds = false, Point? searchFrom = null, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // The result is untracked, and identity resolution shares objects for rows that repeat
        // across includes.
        var tournament = await QueryTournaments(context, includeParticipants, includeMatches, includeRounds)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(t => t.Id == tournamentId, cancellationToken);
        if (tournament != null)
        {
            SetDistance(tournament, searchFrom);
        }
        return tournament;
    }

    public async Task<(List<TournamentModel> tournaments, PageInfo pageInfo)> GetTournamentsAsync(TournamentFilter filter, PageInfo pageInfo, Point? searchFrom = null, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var query = QueryTournaments(context, includeParticipants: true, includeMatches: false, includeRounds: false);
        // The filters combine with AND, so when both Status and Statuses are given, both must
        // hold.
        if (filter.Status != null)
        {
            query = query.Where(t => t.Status == filter.Status);
        }
        if (filter.Statuses is { Count: > 0 } statuses)
        {
            query = query.Where(t => statuses.Contains(t.Status));
        }
        if (filter.TournamentType != null)
        {
            query = query.Where(t => t.TournamentType == filter.TournamentType);
        }
        if (filter.ChatId != null)
        {
            query = query.Where(t => t.ChatId == filter.ChatId);
        }
        if (filter.OrganizerId != null)
        {
            query = query.Where(t => t.OrganizerId == filter.OrganizerId);
        }
        if (filter.ExcludeDraftsNotOwnedBy is { } owner)
        {
            // Drafts are shown only to their organizer; co-organizers are not counted here.
            query = query.Where(t => t.Status != TournamentStatus.Draft || t.OrganizerId == owner);
        }
        if (filter.ParticipantOrOrganizerId is { } member)
        {
            // A member is the organizer, a co-organizer or a participant not removed.
            query = query.Where(t => t.OrganizerId == member
                || t.CoOrganizers.Any(c => c.PlayerId == member)
                || t.Participants.Any(p => p.PlayerId == member && p.RemovedAt == null));
        }
        if (filter.HideExpiredRegistrations)
        {
            var now = _now();
            // Registration tournaments whose start has passed are hidden, while those with no
            // start date stay.
            query = query.Where(t => t.Status != TournamentStatus.Registration || t.StartDate == null || t.StartDate >= now);
        }
        if (filter.HideEmptyCancelled)
        {
            // A cancelled tournament stays listed only while it still has an active participant.
            query = query.Where(t => t.Status != TournamentStatus.Cancelled || t.Participants.Any(p => p.RemovedAt == null));
        }
        if (filter.IncludeMatchesForActive)
        {
            // Matches are included for every tournament on the page, whatever its status.
            query = query.Include(t => t.Matches);
        }

        // The count uses the filtered query before paging and gives the total across all pages.
        var total = await query.CountAsync(cancellationToken);
        var tournaments = await query
            .OrderByDescending(t => t.StartDate)
            .ThenByDescending(t => t.Id)
            .Skip(pageInfo.StartIndex)
            .Take(pageInfo.PageSize)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(cancellationToken);
        foreach (var tournament in tournaments)
        {
            SetDistance(tournament, searchFrom);
        }
        // The page info is returned as a copy with the total filled in; the caller's instance is
        // unchanged.
        return (tournaments, pageInfo with { TotalItems = total });
    }

    public async Task<double?> GetTournamentDistanceAsync(int tournamentId, Point searchFrom, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Only the venue location is selected. The result is null when the tournament, its venue
        // or the venue's location is missing.
        var location = await context.Tournaments
            .Where(t => t.Id == tournamentId)
            .Select(t => t.Venue!.Location)
            .FirstOrDefaultAsync(cancellationToken);
        return location == null || searchFrom == null ? null : DistanceMeters(location, searchFrom);
    }

    public async Task<TournamentModel?> GetNearestRegistrationTournamentAsync(DateTime now, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Picks the registration tournament with the earliest start at or after the caller's time.
        return await QueryTournaments(context, includeParticipants: true, includeMatches: false, includeRounds: false)
            .Where(t => t.Status == TournamentStatus.Registration && t.StartDate != null && t.StartDate >= now)
            .OrderBy(t => t.StartDate)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>Copies the model's columns onto the stored row, keeping the recap, and bumps the version.</summary>
    private static async Task<TournamentModel?> ApplyTournamentAsync(TTRatingDB context, TournamentModel model, DateTime now, CancellationToken cancellationToken)
    {
        // The row is loaded tracked and nothing is saved here; the caller saves. SetValues copies
        // matching scalar properties only, not navigations.
        var stored = await context.Tournaments.FirstOrDefaultAsync(t => t.Id == model.Id, cancellationToken);
        if (stored == null)
        {
            return null;
        }
        // Recap and Version are kept so a model cannot overwrite them. Example: stored Version 7
        // and model Version 3 give 8.
        var recap = stored.Recap;
        var version = stored.Version;
        context.Entry(stored).CurrentValues.SetValues(model);
        stored.Recap = recap;
        stored.Version = version + 1;
        stored.UpdatedAt = now;
        return stored;
    }

    public async Task<TournamentModel?> UpdateTournamentAsync(TournamentModel model, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Loads, applies and saves in one context, then reloads untracked with participants.
        var stored = await ApplyTournamentAsync(context, model, _now(), cancellationToken);
        if (stored == null)
        {
            return null;
        }
        await context.SaveChangesAsync(cancellationToken);
        return await GetTournamentAsync(model.Id, includeParticipants: true, cancellationToken: cancellationToken);
    }

    public async Task SetAnnouncementAsync(int tournamentId, int? announcementMessageId, long? announcementChatId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // One direct UPDATE that bypasses change tracking. It leaves UpdatedAt and Version alone
        // and affects nothing when the id does not exist.
        await context.Tournaments
            .Where(t => t.Id == tournamentId)
            .ExecuteUpdateAsync(s => s
                .SetProperty(t => t.AnnouncementMessageId, announcementMessageId)
                .SetProperty(t => t.AnnouncementChatId, announcementChatId), cancellationToken);
    }

    public async Task SetRecapAsync(int tournamentId, string recap, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // A direct update; ApplyTournamentAsync keeps the stored recap, so this is where the recap
        // changes.
        await context.Tournaments
            .Where(t => t.Id == tournamentId)
            .ExecuteUpdateAsync(s => s.SetProperty(t => t.Recap, recap), cancellationToken);
    }

    public async Task<long> BumpVersionAsync(int tournamentId, CancellationToken cancellationToken = default)
    {
        // The increment runs in SQL, and the new value is read back in the same transaction.
        // Example: Version 4 returns 5.
        return await ExecuteInTransactionAsync(async context =>
        {
            var updated = await context.Tournaments
                .Where(t => t.Id == tournamentId)
                .ExecuteUpdateAsync(s => s.SetProperty(t => t.Version, t => t.Version + 1), cancellationToken);
            // Zero affected rows means no tournament has this id.
            if (updated == 0)
            {
                throw new InvalidOperationException($"Tournament {tournamentId} does not exist.");
            }
            return await context.Tournaments.Where(t => t.Id == tournamentId).Select(t => t.Version).FirstAsync(cancellationToken);
        }, cancellationToken: cancellationToken);
    }

    public async Task<(TournamentModel Tournament, List<int> RevertedGameIds)> UpdateTournamentWithConfirmationResetAsync(TournamentModel model, bool resetConfirmations, CancellationToken cancellationToken = default)
    {
        // The apply and the confirmation reset are saved together, so either both happen or
        // neither does.
        await ExecuteInTransactionAsync(async context =>
        {
            var stored = await ApplyTournamentAsync(context, model, _now(), cancellationToken)
                ?? throw new InvalidOperationException($"Tournament {model.Id} does not exist.");
            if (resetConfirmations)
            {
                // The organizer's own confirmation is kept.
                var confirmed = await context.TournamentParticipants
                    .Where(p => p.TournamentId == model.Id && p.RemovedAt == null && p.Confirmed && p.PlayerId != stored.OrganizerId)
                    .ToListAsync(cancellationToken);
                confirmed.ForEach(p => p.Confirmed = false);
            }
            await context.SaveChangesAsync(cancellationToken);
        }, cancellationToken: cancellationToken);

        // This version has no pending confirmation messages or games bound to a tournament to revert.
        var tournament = await GetTournamentAsync(model.Id, includeParticipants: true, cancellationToken: cancellationToken);
        // The second value is always an empty list.
        return (tournament!, new List<int>());
    }

    /// <summary>
    /// Loads participants with their player, the player's hands and the tournament, untracked.
    /// </summary>
    private static IQueryable<TournamentParticipantModel> QueryParticipants(TTRatingDB context) =>
        context.TournamentParticipants
            .Include(p => p.Player).ThenInclude(p => p.Hands)
            .Include(p => p.Tournament)
            .AsNoTrackingWithIdentityResolution();

    public async Task<TournamentParticipantModel?> GetParticipantAsync(int tournamentId, int playerId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await QueryParticipants(context)
            .FirstOrDefaultAsync(p => p.TournamentId == tournamentId && p.PlayerId == playerId, cancellationToken);
    }

    public async Task<TournamentParticipantModel?> GetParticipantByIdAsync(int participantId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await QueryParticipants(context).FirstOrDefaultAsync(p => p.Id == participantId, cancellationToken);
    }

    /// <summary>
    /// True when the player actively takes part in any tournament that organizerId runs or
    /// co-organizes. requireConfirmed narrows this to confirmed participation.
    /// </summary>
    public async Task<bool> IsOrganizerOfPlayerAsync(int organizerId, int playerId, bool requireConfirmed = false, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await context.TournamentParticipants.AnyAsync(p =>
            p.PlayerId == playerId
            && p.RemovedAt == null
            && (!requireConfirmed || p.Confirmed)
            && (p.Tournament.OrganizerId == organizerId || p.Tournament.CoOrganizers.Any(c => c.PlayerId == organizerId)),
            cancellationToken);
    }

    /// <summary>
    /// Live means Registration or Active. Distinct collapses duplicate rows for the same
    /// tournament.
    /// </summary>
    public async Task<List<int>> GetLiveTournamentIdsForPlayerAsync(int playerId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await context.TournamentParticipants
            .Where(p => p.PlayerId == playerId && p.RemovedAt == null
                && (p.Tournament.Status == TournamentStatus.Registration || p.Tournament.Status == TournamentStatus.Active))
            .Select(p => p.TournamentId)
            .Distinct()
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// A player removed earlier is taken back into the same row; an active participant is returned
    /// as it is.
    /// </summary>
    public async Task<TournamentParticipantModel?> AddParticipantAsync(int tournamentId, int playerId, HandType handType, bool confirmed, CancellationToken cancellationToken = default)
    {
        // The lookup includes removed rows, so a player who rejoins reuses the old row. For an
        // active row nothing changes, and the save has nothing to write.
        using var context = GetContext();
        var participant = await context.TournamentParticipants
            .FirstOrDefaultAsync(p => p.TournamentId == tournamentId && p.PlayerId == playerId, cancellationToken);
        if (participant == null)
        {
            participant = new TournamentParticipantModel
            {
                TournamentId = tournamentId,
                PlayerId = playerId,
                HandType = handType,
                Confirmed = confirmed,
                RegisteredAt = _now(),
            };
            context.TournamentParticipants.Add(participant);
        }
        else if (participant.RemovedAt != null)
        {
            participant.RemovedAt = null;
            participant.HandType = handType;
            participant.Confirmed = confirmed;
            participant.RegisteredAt = _now();
        }
        await context.SaveChangesAsync(cancellationToken);
        // SaveChanges fills the Id of a new row, which the untracked reload then uses.
        return await GetParticipantByIdAsync(participant.Id, cancellationToken);
    }

    public async Task RemoveParticipantAsync(int participantId, bool hardDelete, CancellationToken cancellationToken = default)
    {
        await ExecuteInTransactionAsync(async context =>
        {
            var participant = await context.TournamentParticipants.FirstOrDefaultAsync(p => p.Id == participantId, cancellationToken);
            if (participant == null)
            {
                return;
            }
            // The participation tokens are deleted first with a direct DELETE inside the
            // transaction, before the participant row goes.
            if (hardDelete)
            {
                await context.TournamentParticipationTokens
                    .Where(t => t.ParticipantId == participantId)
                    .ExecuteDeleteAsync(cancellationToken);
                context.TournamentParticipants.Remove(participant);
            }
            else
            {
                // Soft removal keeps the row, and RemovedAt hides it from every active-participant
                // filter.
                participant.RemovedAt = _now();
            }
            await context.SaveChangesAsync(cancellationToken);
        }, cancellationToken: cancellationToken);
    }

    /// <summary>Loads the participant row tracked, applies the change and returns it reloaded.</summary>
    private async Task<TournamentParticipantModel?> UpdateParticipantAsync(int participantId, Action<TournamentParticipantModel> change, CancellationToken cancellationToken)
    {
        // The block disposes the context before the reload opens another one.
        using (var context = GetContext())
        {
            var participant = await context.TournamentParticipants.FirstOrDefaultAsync(p => p.Id == participantId, cancellationToken);
            if (participant == null)
            {
                return null;
            }
            change(participant);
            await context.SaveChangesAsync(cancellationToken);
        }
        return await GetParticipantByIdAsync(participantId, cancellationToken);
    }

    /// <summary>
    /// Each of these four wraps UpdateParticipantAsync with a one-property change and returns null
    /// for an unknown participant.
    /// </summary>
    public Task<TournamentParticipantModel?> ConfirmParticipationAsync(int participantId, CancellationToken cancellationToken = default) =>
        UpdateParticipantAsync(participantId, p => p.Confirmed = true, cancellationToken);

    public Task<TournamentParticipantModel?> UpdateParticipantHandTypeAsync(int participantId, HandType handType, CancellationToken cancellationToken = default) =>
        UpdateParticipantAsync(participantId, p => p.HandType = handType, cancellationToken);

    public Task<TournamentParticipantModel?> UpdateParticipantSeedRatingAsync(int participantId, int? seedRating, CancellationToken cancellationToken = default) =>
        UpdateParticipantAsync(participantId, p => p.SeedRating = seedRating, cancellationToken);

    public Task<TournamentParticipantModel?> SetParticipantPaidAsync(int participantId, bool paid, CancellationToken cancellationToken = default) =>
        UpdateParticipantAsync(participantId, p => p.Paid = paid, cancellationToken);

    /// <summary>
    /// Clears every active confirmation except exceptPlayerId's and returns the ids of the
    /// participants that were reset.
    /// </summary>
    public async Task<List<int>> ResetConfirmationsAsync(int tournamentId, int exceptPlayerId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var confirmed = await context.TournamentParticipants
            .Where(p => p.TournamentId == tournamentId && p.RemovedAt == null && p.Confirmed && p.PlayerId != exceptPlayerId)
            .ToListAsync(cancellationToken);
        confirmed.ForEach(p => p.Confirmed = false);
        await context.SaveChangesAsync(cancellationToken);
        return confirmed.Select(p => p.Id).ToList();
    }

    public async Task<List<TournamentCoOrganizerModel>> GetCoOrganizersAsync(int tournamentId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Co-organizers are listed in the order they were added.
        return await context.TournamentCoOrganizers
            .Include(c => c.Player)
            .Where(c => c.TournamentId == tournamentId)
            .OrderBy(c => c.AddedAt)
            .AsNoTracking()
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Inserts or updates the row. AddedAt is set only when the row is created, and the returned
    /// entity has no Player loaded.
    /// </summary>
    public async Task<TournamentCoOrganizerModel> AddOrUpdateCoOrganizerAsync(int tournamentId, int playerId, bool canFinish, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var coOrganizer = await context.TournamentCoOrganizers
            .FirstOrDefaultAsync(c => c.TournamentId == tournamentId && c.PlayerId == playerId, cancellationToken);
        if (coOrganizer == null)
        {
            coOrganizer = new TournamentCoOrganizerModel { TournamentId = tournamentId, PlayerId = playerId, AddedAt = _now() };
            context.TournamentCoOrganizers.Add(coOrganizer);
        }
        coOrganizer.CanFinish = canFinish;
        await context.SaveChangesAsync(cancellationToken);
        return coOrganizer;
    }

    /// <summary>
    /// Unlike AddOrUpdateCoOrganizerAsync, this never inserts; it returns null when the player is
    /// not a co-organizer.
    /// </summary>
    public async Task<TournamentCoOrganizerModel?> SetCoOrganizerCanFinishAsync(int tournamentId, int playerId, bool canFinish, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var coOrganizer = await context.TournamentCoOrganizers
            .FirstOrDefaultAsync(c => c.TournamentId == tournamentId && c.PlayerId == playerId, cancellationToken);
        if (coOrganizer == null)
        {
            return null;
        }
        coOrganizer.CanFinish = canFinish;
        await context.SaveChangesAsync(cancellationToken);
        return coOrganizer;
    }

    public async Task<bool> RemoveCoOrganizerAsync(int tournamentId, int playerId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // A direct delete; the result is true when a row was removed.
        return await context.TournamentCoOrganizers
            .Where(c => c.TournamentId == tournamentId && c.PlayerId == playerId)
            .ExecuteDeleteAsync(cancellationToken) > 0;
    }

    public async Task<List<TournamentMatchModel>> GetMatchesAsync(int tournamentId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Cancelled matches are left out, and the order is table, then round, then id.
        return await QueryMatches(context)
            .Where(m => m.TournamentId == tournamentId && m.Status != TournamentMatchStatus.Cancelled)
            .OrderBy(m => m.TableNumber)
            .ThenBy(m => m.Round)
            .ThenBy(m => m.Id)
            .ToListAsync(cancellationToken);
    }

    public async Task<TournamentMatchModel?> GetMatchAsync(int matchId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await QueryMatches(context).FirstOrDefaultAsync(m => m.Id == matchId, cancellationToken);
    }

    /// <summary>Copies the model's columns (not its related rows) onto the stored match.</summary>
    public async Task<TournamentMatchModel?> UpdateMatchAsync(TournamentMatchModel model, CancellationToken cancellationToken = default)
    {
        // SetValues copies the model's scalar columns, and the model's navigations are ignored.
        // The match is then reloaded with its participants.
        using (var context = GetContext())
        {
            var stored = await context.TournamentMatches.FirstOrDefaultAsync(m => m.Id == model.Id, cancellationToken);
            if (stored == null)
            {
                return null;
            }
            context.Entry(stored).CurrentValues.SetValues(model);
            await context.SaveChangesAsync(cancellationToken);
        }
        return await GetMatchAsync(model.Id, cancellationToken);
    }

    /// <summary>
    /// Each move puts the live match of the participant on the given table.
    /// </summary>
    public async Task<TournamentModel?> SetTablesCountAsync(int tournamentId, byte tablesCount, IReadOnlyList<(int ParticipantId, byte TableNumber)> moves, CancellationToken cancellationToken = default)
    {
        // The transaction returns whether the tournament exists, and the reload happens after it
        // commits.
        var found = await ExecuteInTransactionAsync(async context =>
        {
            var tournament = await context.Tournaments.FirstOrDefaultAsync(t => t.Id == tournamentId, cancellationToken);
            if (tournament == null)
            {
                return false;
            }
            tournament.TablesCount = tablesCount;
            tournament.UpdatedAt = _now();
            if (moves.Count > 0)
            {
                var live = await context.TournamentMatches
                    .Where(m => m.TournamentId == tournamentId
                        && (m.Status == TournamentMatchStatus.Called || m.Status == TournamentMatchStatus.Active || m.Status == TournamentMatchStatus.InProgress))
                    .ToListAsync(cancellationToken);
                foreach (var (participantId, tableNumber) in moves)
                {
                    // Only live matches move; a participant with no live match is skipped, and the
                    // first live match found is used.
                    var match = live.FirstOrDefault(m => m.Participant1Id == participantId || m.Participant2Id == participantId);
                    if (match != null)
                    {
                        match.TableNumber = tableNumber;
                    }
                }
            }
            await context.SaveChangesAsync(cancellationToken);
            return true;
        }, cancellationToken: cancellationToken);
        return found ? await GetTournamentAsync(tournamentId, cancellationToken: cancellationToken) : null;
    }

    /// <summary>
    /// Stores the stage's sets in the schema and applies them to the stage's matches not yet started.
    /// </summary>
    public async Task<TournamentModel?> SetStageSetsAsync(int tournamentId, TournamentStage stage, byte setsToWin, CancellationToken cancellationToken = default)
    {
        var found = await ExecuteInTransactionAsync(async context =>
        {
            var tournament = await context.Tournaments.FirstOrDefaultAsync(t => t.Id == tournamentId, cancellationToken);
            if (tournament == null)
            {
                return false;
            }
            // Without a stored schema, a default is built from the type, falling back to round
            // robin, and from SetsInMatch.
            var schema = tournament.Schema ?? SchemaCalculator.DefaultSchemaFor(tournament.TournamentType ?? TournamentType.RoundRobin, tournament.SetsInMatch);
            // Groups and Bracket set their own stage's count; any other stage sets the general
            // Sets.
            tournament.Schema = stage switch
            {
                TournamentStage.Groups => schema with { SetsGroups = setsToWin },
                TournamentStage.Bracket => schema with { SetsBracket = setsToWin },
                _ => schema with { Sets = setsToWin },
            };
            tournament.UpdatedAt = _now();

            // Only matches not yet started, Scheduled or Called, take the new count; Active and
            // InProgress matches keep theirs.
            var pending = await context.TournamentMatches
                .Where(m => m.TournamentId == tournamentId && (m.Status == TournamentMatchStatus.Scheduled || m.Status == TournamentMatchStatus.Called))
                .ToListAsync(cancellationToken);
            foreach (var match in pending)
            {
                var isGroup = GroupRoundCoding.IsGroupRound(match.Round);
                // Single applies to every pending match, Groups only to group rounds and Bracket
                // only to the others. Example: with stage Bracket, a group match gives (false) ==
                // true, so it is skipped.
                if (stage == TournamentStage.Single || (stage == TournamentStage.Groups) == isGroup)
                {
                    match.SetsToWin = setsToWin;
                }
            }
            await context.SaveChangesAsync(cancellationToken);
            return true;
        }, cancellationToken: cancellationToken);
        return found ? await GetTournamentAsync(tournamentId, cancellationToken: cancellationToken) : null;
    }

    /// <summary>
    /// The scheduler for the schema: groups, a bracket (with every place played out in the
    /// consolation types), a double round robin, a league or a round robin.
    /// </summary>
    private static ITournamentScheduler SchedulerFor(TournamentModel tournament, TournamentType tournamentType, TournamentSchema schema)
    {
        // Consolation types are chosen by tournament type before the schema flags are checked.
        // They differ only in how many long rounds are played, and the mixed type defaults to 1.
        switch (tournamentType)
        {
            case TournamentType.ConsolationShort:
                return new ConsolationScheduler(longRounds: 0);
            case TournamentType.ConsolationLong:
                return new ConsolationScheduler(longRounds: int.MaxValue);
            case TournamentType.ConsolationMixed:
                return new ConsolationScheduler(longRounds: tournament.LongRounds ?? 1);
        }

        // The flags are checked in order, so a schema with both Groups and Bracket gets the group
        // scheduler. Without a matching flag, the tournament type decides.
        var flags = TournamentFormatCatalog.GetFlags(schema.Type);
        return flags switch
        {
            { Groups: true } => new SchemaGroupScheduler(schema),
            { Bracket: true } => new SchemaBracketScheduler(schema),
            { Async: true } => new LeagueScheduler(),
            { Rr: 2 } => new DoubleRoundRobinScheduler(),
            _ => tournamentType switch
            {
                TournamentType.DoubleRoundRobin => new DoubleRoundRobinScheduler(),
                TournamentType.League => new LeagueScheduler(),
                _ => new RoundRobinScheduler(),
            },
        };
    }

    /// <summary>
    /// Builds the matches for the active participants and stores them with the schema, type and
    /// table count of the tournament. The status is left to the caller.
    /// </summary>
    public async Task<List<TournamentMatchModel>> GenerateScheduleAsync(int tournamentId, byte tablesCount, TournamentType tournamentType, TournamentSchema schema, CancellationToken cancellationToken = default)
    {
        await ExecuteInTransactionAsync(async context =>
        {
            // FirstAsync throws when the tournament is missing, which fails the transaction.
            var tournament = await context.Tournaments.FirstAsync(t => t.Id == tournamentId, cancellationToken);
            // Active participants in id order give the scheduler the same input on every run.
            var participants = await context.TournamentParticipants
                .Include(p => p.Player).ThenInclude(p => p.Hands)
                .Where(p => p.TournamentId == tournamentId && p.RemovedAt == null)
                .OrderBy(p => p.Id)
                .ToListAsync(cancellationToken);

            var matches = SchedulerFor(tournament, tournamentType, schema).GenerateMatches(participants);
            var now = _now();
            foreach (var match in matches)
            {
                match.TournamentId = tournamentId;
                // Sets chosen by the scheduler are kept; otherwise group rounds get the group
                // count and other rounds the bracket count. The new matches are added alongside
                // any already stored.
                match.SetsToWin ??= StageSets.ForMatch(schema, GroupRoundCoding.IsGroupRound(match.Round));
                match.ScheduledAt = now;
            }
            context.TournamentMatches.AddRange(matches);

            tournament.Schema = schema;
            tournament.TournamentType = tournamentType;
            tournament.TablesCount = tablesCount;
            tournament.UpdatedAt = now;
            await context.SaveChangesAsync(cancellationToken);
        }, cancellationToken: cancellationToken);

        // Returns every non-cancelled match of the tournament, not only the new ones.
        return await GetMatchesAsync(tournamentId, cancellationToken);
    }

    /// <summary>
    /// Once every group match is decided, seeds the finals of a groups format from the group
    /// results; returns the new matches, or none when the stage is not due or already built.
    /// </summary>
    public async Task<List<TournamentMatchModel>> BuildSecondStageAsync(int tournamentId, CancellationToken cancellationToken = default)
    {
        var created = await ExecuteInTransactionAsync(async context =>
        {
            var tournament = await context.Tournaments.FirstOrDefaultAsync(t => t.Id == tournamentId, cancellationToken);
            var schema = tournament?.Schema;
            // Only formats with groups have a second stage.
            if (schema == null || TournamentFormatCatalog.GetFlags(schema.Type) is not { Groups: true })
            {
                return new List<int>();
            }

            var matches = await context.TournamentMatches
                .Where(m => m.TournamentId == tournamentId && m.Status != TournamentMatchStatus.Cancelled)
                .ToListAsync(cancellationToken);
            var groupMatches = matches.Where(m => GroupRoundCoding.IsGroupRound(m.Round)).ToList();
            // Nothing is built when there are no group matches, when any non-group match exists
            // (the stage is already built), or while any group match is open. Example: 5 of 6
            // group matches completed and one Scheduled returns empty.
            if (groupMatches.Count == 0 || matches.Count > groupMatches.Count || groupMatches.Any(m => IsOpen(m.Status)))
            {
                return new List<int>();
            }

            var participants = await context.TournamentParticipants
                .Include(p => p.Player).ThenInclude(p => p.Hands)
                .Where(p => p.TournamentId == tournamentId && p.RemovedAt == null)
                .ToListAsync(cancellationToken);
            // The walkover score is passed on for the builder to use when it works out the
            // seeding.
            var second = SecondStageBuilder.Build(schema, tournamentId, participants, groupMatches, tournament!.WalkoverScore);
            var now = _now();
            foreach (var match in second)
            {
                match.TournamentId = tournamentId;
                match.SetsToWin ??= StageSets.ForMatch(schema, isGroupMatch: false);
                match.ScheduledAt = now;
            }
            context.TournamentMatches.AddRange(second);
            await context.SaveChangesAsync(cancellationToken);
            // SaveChanges has filled the new ids, which are used to pick the created matches out
            // of the reload.
            return second.Select(m => m.Id).ToList();
        }, cancellationToken: cancellationToken);

        if (created.Count == 0)
        {
            return new List<TournamentMatchModel>();
        }
        var all = await GetMatchesAsync(tournamentId, cancellationToken);
        return all.Where(m => created.Contains(m.Id)).ToList();
    }

    public async Task<List<TournamentParticipantModel>> GetActiveParticipantsAsync(int tournamentId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        return await QueryParticipants(context)
            .Where(p => p.TournamentId == tournamentId && p.RemovedAt == null)
            .OrderBy(p => p.Id)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The next scheduled match with both players, neither of them on a table now: group rounds
    /// before the later stage, earlier rounds first, then by creation.
    /// </summary>
    public async Task<TournamentMatchModel?> GetNextMatchToCallAsync(int tournamentId, CancellationToken cancellationToken = default)
    {
        // Works in memory on all non-cancelled matches. The busy set holds every participant now
        // in a Called, Active or InProgress match.
        var matches = await GetMatchesAsync(tournamentId, cancellationToken);
        var busy = matches
            .Where(m => IsLiveOnTable(m.Status))
            .SelectMany(m => new[] { m.Participant1Id, m.Participant2Id })
            .Where(id => id != null)
            .ToHashSet();
        // Group matches come first and are ordered by their round within the group; later stages
        // follow by Round, and ties go to the lower id. Matches with an empty slot are never
        // called.
        return matches
            .Where(m => m.Status == TournamentMatchStatus.Scheduled
                && m.Participant1Id != null && m.Participant2Id != null
                && !busy.Contains(m.Participant1Id) && !busy.Contains(m.Participant2Id))
            .OrderBy(m => GroupRoundCoding.IsGroupRound(m.Round) ? 0 : 1)
            .ThenBy(m => GroupRoundCoding.IsGroupRound(m.Round) ? GroupRoundCoding.RoundWithinGroupOf(m.Round!.Value) : m.Round ?? 0)
            .ThenBy(m => m.Id)
            .FirstOrDefault();
    }

    public async Task<List<TournamentStandingEntry>> CalculateStandingsAsync(int tournamentId, CancellationToken cancellationToken = default)
    {
        var tournament = await GetTournamentAsync(tournamentId, includeParticipants: true, includeMatches: true, cancellationToken: cancellationToken);
        // A missing tournament gives an empty list.
        return tournament == null ? new List<TournamentStandingEntry>() : new TournamentStandingsCalculator().Calculate(tournament);
    }

    /// <summary>
    /// Marks the tournament finished and its results published, gives each participant the place
    /// the standings decide and the net rating change of the tournament's rated games.
    /// </summary>
    public async Task<TournamentModel?> FinishTournamentAsync(int tournamentId, CancellationToken cancellationToken = default)
    {
        // The standings are computed from an untracked snapshot taken before the transaction.
        var snapshot = await GetTournamentAsync(tournamentId, includeParticipants: true, includeMatches: true, cancellationToken: cancellationToken);
        if (snapshot == null)
        {
            return null;
        }
        // Only overall entries, those without a group number, count. A player listed more than
        // once gets the best (lowest) place.
        var places = new TournamentStandingsCalculator().Calculate(snapshot)
            .Where(s => s.GroupNumber == null)
            .GroupBy(s => s.PlayerId)
            .ToDictionary(g => g.Key, g => g.Min(s => s.Place));

        await ExecuteInTransactionAsync(async context =>
        {
            var tournament = await context.Tournaments.FirstAsync(t => t.Id == tournamentId, cancellationToken);
            var now = _now();
            tournament.Status = TournamentStatus.Finished;
            tournament.ResultsPublishedAt = now;
            tournament.UpdatedAt = now;
            // The tournament is marked finished, stamped and versioned in the same save as the
            // participant results.
            tournament.Version++;

            // Discarded games are excluded, and the hands are loaded so each side can be matched
            // to a player id.
            var games = await context.Games
                .Include(g => g.PlayerHand1)
                .Include(g => g.PlayerHand2)
                .Where(g => g.TournamentId == tournamentId && g.DiscardedById == null)
                .ToListAsync(cancellationToken);
            var participants = await context.TournamentParticipants
                .Where(p => p.TournamentId == tournamentId && p.RemovedAt == null)
                .ToListAsync(cancellationToken);
            foreach (var participant in participants)
            {
                // A participant absent from the standings gets a null placement.
                participant.Placement = places.TryGetValue(participant.PlayerId, out var place) ? place : null;
                var played = games.Where(g => g.PlayerHand1.PlayerId == participant.PlayerId || g.PlayerHand2.PlayerId == participant.PlayerId).ToList();
                // With no games the stored delta is kept; otherwise the deltas of the player's
                // side are summed. Example: +12 in one game and −5 in another give 7.
                participant.RatingDelta = played.Count == 0
                    ? participant.RatingDelta
                    : played.Sum(g => g.PlayerHand1.PlayerId == participant.PlayerId ? g.RatingDelta1 : g.RatingDelta2);
            }
            await context.SaveChangesAsync(cancellationToken);
        }, cancellationToken: cancellationToken);

        return await GetTournamentAsync(tournamentId, includeParticipants: true, includeMatches: true, cancellationToken: cancellationToken);
    }

    public async Task CancelMatchesAsync(int tournamentId, IReadOnlyList<int> matchIds, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // A direct update; ids belonging to another tournament match nothing.
        await context.TournamentMatches
            .Where(m => m.TournamentId == tournamentId && matchIds.Contains(m.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(m => m.Status, TournamentMatchStatus.Cancelled), cancellationToken);
    }

    public async Task PersistFinalResultsAsync(int tournamentId, IReadOnlyDictionary<int, (int? FinishPlace, int RatingDelta)>? resultsByParticipantId, CancellationToken cancellationToken = default)
    {
        // A null or empty map does nothing, without opening a transaction.
        if (resultsByParticipantId == null || resultsByParticipantId.Count == 0)
        {
            return;
        }
        await ExecuteInTransactionAsync(async context =>
        {
            var ids = resultsByParticipantId.Keys.ToList();
            // Only participants of this tournament among the given ids are loaded, so the indexer
            // below always finds its key.
            var participants = await context.TournamentParticipants
                .Where(p => p.TournamentId == tournamentId && ids.Contains(p.Id))
                .ToListAsync(cancellationToken);
            foreach (var participant in participants)
            {
                var (place, delta) = resultsByParticipantId[participant.Id];
                participant.Placement = place;
                participant.RatingDelta = delta;
            }
            await context.SaveChangesAsync(cancellationToken);
        }, cancellationToken: cancellationToken);
    }

    public async Task UpdateParticipantsRatingDeltaAsync(IReadOnlyDictionary<int, int?> ratingDeltaByParticipantId, CancellationToken cancellationToken = default)
    {
        if (ratingDeltaByParticipantId.Count == 0)
        {
            return;
        }
        using var context = GetContext();
        var ids = ratingDeltaByParticipantId.Keys.ToList();
        // Not limited to one tournament; a null value clears the stored delta.
        var participants = await context.TournamentParticipants.Where(p => ids.Contains(p.Id)).ToListAsync(cancellationToken);
        participants.ForEach(p => p.RatingDelta = ratingDeltaByParticipantId[p.Id]);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task<List<TournamentModel>> GetActiveTournamentsAsync(CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Loads active tournaments with their participants and matches.
        return await QueryTournaments(context, includeParticipants: true, includeMatches: true, includeRounds: false)
            .Where(t => t.Status == TournamentStatus.Active)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(cancellationToken);
    }

    public async Task<List<TournamentModel>> GetExpiredRegistrationTournamentsAsync(DateTime startedBefore, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Registration tournaments whose start is at or before the cutoff, oldest first.
        return await QueryTournaments(context, includeParticipants: true, includeMatches: false, includeRounds: false)
            .Where(t => t.Status == TournamentStatus.Registration && t.StartDate != null && t.StartDate <= startedBefore)
            .OrderBy(t => t.StartDate)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Finished native tournaments from the date on, with the RTTF ids of their participants.
    /// </summary>
    public async Task<List<NativeTournamentRoster>> GetNativeTournamentRostersSinceAsync(DateTime fromStartDate, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Includes finished tournaments starting from the given date that still have an active
        // participant. Only participants with an RTTF id go into the roster, and the set removes
        // repeated ids.
        var rows = await context.Tournaments
            .Where(t => t.Status == TournamentStatus.Finished && t.StartDate >= fromStartDate
                && t.Participants.Any(p => p.RemovedAt == null))
            .OrderBy(t => t.StartDate)
            .Select(t => new
            {
                t.Id,
                t.Name,
                t.AnnouncementChatId,
                t.AnnouncementMessageId,
                RttfUserIds = t.Participants
                    .Where(p => p.RemovedAt == null && p.Player.RttfUserId != null)
                    .Select(p => p.Player.RttfUserId!.Value)
                    .ToList(),
            })
            .ToListAsync(cancellationToken);
        return rows
            .Select(r => new NativeTournamentRoster(r.Id, r.Name, r.AnnouncementChatId, r.AnnouncementMessageId, r.RttfUserIds.ToHashSet()))
            .ToList();
    }
}
