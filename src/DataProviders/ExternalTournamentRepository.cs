/*
 * Keeps records of external tournament imports, each tied to a Telegram chat and message, along
 * with the player who imported it. Every method opens its own context and disposes it before
 * returning, so returned records are detached. All reads go through Tournaments, which loads the
 * chat and the importer. A revert does not delete the row. It only sets RevertedById, so a
 * reverted import is still found by id and by Telegram ids, but it is left out of the link lookup
 * and the unfinished list.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ALDENO.Configuration;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.DataProviders;

internal class ExternalTournamentRepository : SqlServicesBase, IExternalTournamentRepository
{
    /// <summary>
    /// Read only in GetUnfinishedExternalTournamentsAsync, for the import timeout.
    /// </summary>
    private readonly AldenoConfiguration _configuration;

    public ExternalTournamentRepository(ILoggerFactory loggerFactory, string connectionString, TimeProvider timeProvider, AldenoConfiguration configuration)
        : base(loggerFactory, connectionString, timeProvider)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// The chat is resolved from the Telegram chat id inside the same context before the insert.
    /// Only ImportedById is set, so ImportedBy on the returned object is not loaded, unlike records
    /// read back through Tournaments.
    /// </summary>
    public async Task<ExternalTournamentModel> RegisterNewExternalTournamentAsync(string normalizedUrl, string name, DateTime tournamentDate, PlayerModel importedBy, bool isFinished, TelegramIds ids)
    {
        using var context = GetContext();
        var tournament = new ExternalTournamentModel
        {
            Link = normalizedUrl,
            Name = name,
            OriginalDate = tournamentDate,
            ImportDate = _now(),
            IsFinished = isFinished,
            Chat = await GetChatByTelegramChatIdAsync(context, ids.ChatId),
            TelegramTopicId = ids.TopicId,
            TelegramMessageId = ids.MessageId,
            ImportedById = importedBy.Id
        };
        await context.ExternalTournaments.AddAsync(tournament);
        // After this save, the returned object carries the generated Id.
        await context.SaveChangesAsync();
        return tournament;
    }

    public async Task<ExternalTournamentModel?> GetExternalTournamentAsync(int tournamentId)
    {
        using var context = GetContext();
        return await Tournaments(context).FirstOrDefaultAsync(t => t.Id == tournamentId);
    }

    /// <summary>
    /// Topic id plays no part in the match, and reverted imports are not filtered out here. Without
    /// ordering, any one of several matching rows may come back.
    /// </summary>
    public async Task<ExternalTournamentModel?> GetExternalTournamentByTelegramIdsAsync(TelegramIds ids)
    {
        using var context = GetContext();
        return await Tournaments(context)
            .FirstOrDefaultAsync(t => t.Chat!.TelegramChatId == ids.ChatId && t.TelegramMessageId == ids.MessageId);
    }

    public async Task<ExternalTournamentModel?> GetExternalTournamentByLinkAsync(string normalizedUrl)
    {
        using var context = GetContext();
        // A reverted import doesn't hold the link any more.
        return await Tournaments(context).FirstOrDefaultAsync(t => t.Link == normalizedUrl && t.RevertedById == null);
    }

    /// <summary>
    /// Identity resolution lets a player who appears in several games come back as a single shared
    /// object, even though nothing is tracked. Games are returned in Id order.
    /// </summary>
    public async Task<List<GameModel>> GetExternalTournamentGamesAsync(int tournamentId)
    {
        using var context = GetContext();
        return await context.Games
            .Include(g => g.Chat)
            .Include(g => g.PlayerHand1).ThenInclude(h => h.Player)
            .Include(g => g.PlayerHand2).ThenInclude(h => h.Player)
            .Where(g => g.ExternalTournamentId == tournamentId)
            .OrderBy(g => g.Id)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync();
    }

    /// <summary>
    /// Returns null when there is no such tournament. Reverting again overwrites the earlier
    /// reverter id. The tournament's games are not touched here.
    /// </summary>
    public async Task<ExternalTournamentModel?> RevertExternalTournamentAsync(int tournamentId, int revertedById)
    {
        using var context = GetContext();
        var tournament = await Tournaments(context).FirstOrDefaultAsync(t => t.Id == tournamentId);
        if (tournament == null)
        {
            return null;
        }

        tournament.RevertedById = revertedById;
        await context.SaveChangesAsync();
        return tournament;
    }

    public async Task<List<ExternalTournamentModel>> GetUnfinishedExternalTournamentsAsync(bool onlyNotExpired, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // A tournament expires once it is older than the import timeout.
        var since = _now() - _configuration.TournamentImportTimeout;
        return await Tournaments(context)
            .Where(t => !t.IsFinished && t.RevertedById == null && (!onlyNotExpired || t.OriginalDate >= since))
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// A null argument leaves its field unchanged. isFinished can also set a tournament back to
    /// unfinished. Returns null when the id is unknown, without saving anything.
    /// </summary>
    public async Task<ExternalTournamentModel?> UpdateExternalTournamentDataAsync(int tournamentId, TelegramIds? ids = null, bool? isFinished = null, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        var tournament = await Tournaments(context).FirstOrDefaultAsync(t => t.Id == tournamentId, cancellationToken);
        if (tournament == null)
        {
            return null;
        }

        // Telegram ids are replaced as a whole: chat, topic and message together. This holds even
        // when the new topic id is null.
        if (ids is { } telegramIds)
        {
            tournament.Chat = await GetChatByTelegramChatIdAsync(context, telegramIds.ChatId, cancellationToken);
            tournament.TelegramTopicId = telegramIds.TopicId;
            tournament.TelegramMessageId = telegramIds.MessageId;
        }

        if (isFinished != null)
        {
            tournament.IsFinished = isFinished.Value;
        }

        await context.SaveChangesAsync(cancellationToken);
        return tournament;
    }

    /// <summary>
    /// The shared base query for every read in this class, so each one comes back with Chat and
    /// ImportedBy filled in.
    /// </summary>
    private static IQueryable<ExternalTournamentModel> Tournaments(TTRatingDB context)
        => context.ExternalTournaments.Include(t => t.Chat).Include(t => t.ImportedBy);
}
