/*
 * Provides the shared database plumbing for SQL-backed services. Each call gets a fresh TTRatingDB
 * context. Work runs in a transaction inside EF Core's execution strategy, and there are helpers
 * for looking up chats, creating player hands on demand and merging duplicate players.
 * ReplacePlayersAsync is the heaviest path. It first uses QueryGamesForBoth to refuse a merge when
 * valuable games link a duplicate and the survivor. It then re-points every reference to the
 * replacement, getting target hands from GetOrCreatePlayerHandAsync and handing tournament rows to
 * ReassignTournamentReferencesAsync, and deletes each duplicate. It expects the caller's
 * transaction on the same context, such as the one ExecuteInTransactionAsync supplies.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ALDENO.Configuration;
using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// The primary constructor captures loggerFactory and connectionString so that GetContext can build
/// a new context on every call.
/// </summary>
public abstract class SqlServicesBase(ILoggerFactory loggerFactory, string connectionString, TimeProvider timeProvider)
{
    protected readonly TimeProvider _timeProvider = timeProvider;
    /// <summary>
    /// Derived services read the current UTC time through the injected TimeProvider, so supplying a
    /// different provider changes the clock they all see.
    /// </summary>
    protected DateTime _now() => _timeProvider.GetUtcNow().UtcDateTime;

    private readonly ILogger<SqlServicesBase> _logger = loggerFactory.CreateLogger<SqlServicesBase>();

    /// <summary>
    /// Passed into each context when it is created, so changing it affects only contexts created
    /// afterwards.
    /// </summary>
    public bool IsDebug { get; set; } = false;

    internal TTRatingDB GetContext()
    {
        // Returns a new context on every call; the caller owns it and must dispose it.
        return new TTRatingDB(loggerFactory, connectionString, IsDebug);
    }

    /// <summary>
    /// Runs operation on a single new context in one transaction and returns its result only after
    /// a successful commit; the context is disposed when the strategy finishes or throws.
    /// </summary>
    internal async Task<TResult> ExecuteInTransactionAsync<TResult>(
        Func<TTRatingDB, Task<TResult>> operation,
        System.Data.IsolationLevel isolationLevel = System.Data.IsolationLevel.Unspecified,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();

        // The whole lambda is the unit the execution strategy may rerun, so on a retry a new
        // transaction is begun on the same context.
        return await context.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            // Unspecified selects the overload without an isolation level, which leaves the choice
            // to the database provider's default.
            using var transaction = isolationLevel == System.Data.IsolationLevel.Unspecified
                ? await context.Database.BeginTransactionAsync(cancellationToken)
                : await context.Database.BeginTransactionAsync(isolationLevel, cancellationToken);

            // Ensure no stale entities leak between retry attempts
            context.ChangeTracker.Clear();

            // If operation throws, the commit below is skipped and disposing the transaction
            // leaves its changes uncommitted.
            var result = await operation(context);

            await transaction.CommitAsync(cancellationToken);
            return result;
        });
    }

    internal Task ExecuteInTransactionAsync(
        Func<TTRatingDB, Task> operation,
        System.Data.IsolationLevel isolationLevel = System.Data.IsolationLevel.Unspecified,
        CancellationToken cancellationToken = default)
    {
        // Adapts an operation with no result to the generic overload by returning null, so both
        // overloads share the same retry, transaction and disposal handling.
        return ExecuteInTransactionAsync<object?>(async context =>
        {
            await operation(context);
            return null;
        }, isolationLevel, cancellationToken);
    }

    /// <summary>
    /// Gets a chat by its Telegram chat ID with tracking enabled.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="telegramChatId">Telegram chat ID to find.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Chat model.</returns>
    /// <exception cref="ChatNotFoundException">Thrown when chat is not found.</exception>
    internal static async Task<ChatModel> GetChatByTelegramChatIdAsync(
        TTRatingDB context,
        long telegramChatId,
        CancellationToken cancellationToken = default)
    {
        // The query is tracked, so changes made to the returned chat are written by a later
        // SaveChanges on the same context.
        return await context.Chats
            .Where(c => c.TelegramChatId == telegramChatId)
            .FirstOrDefaultAsync(cancellationToken)
            ?? throw new ChatNotFoundException(telegramChatId);
    }

    /// <summary>
    /// Gets a player's hand by type, creating it if it doesn't exist.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="playerId">Player ID.</param>
    /// <param name="handType">Hand type (Rating, VeteranRating, etc).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Hand model.</returns>
    /// <exception cref="PlayerNotFoundException">Thrown when player is not found.</exception>
    internal static async Task<HandModel> GetOrCreatePlayerHandAsync(
        TTRatingDB context,
        int playerId,
        ALDENO.Types.HandType handType,
        CancellationToken cancellationToken = default)
    {
        // Queries the database for an existing hand of this type; only the first match is used if
        // several exist.
        var hand = await context.Hands
            .FirstOrDefaultAsync(h => h.PlayerId == playerId && h.HandType == handType, cancellationToken);

        if (hand == null)
        {
            // Find checks entities already tracked by the context before querying, and throws
            // PlayerNotFoundException when neither source has the player.
            var player = context.Players.Find(playerId) ?? throw new PlayerNotFoundException(playerId);
            hand = new HandModel
            {
                Player = player,
                HandType = handType
            };

            // Only hands created for external players start rated with the configured
            // qualification points; other players keep the model's defaults.
            if (player.IsExternal)
            {
                hand.QualificationPoints = AldenoConfiguration.EloQualificationPoints;
                hand.IsRated = true;
            }

            await context.Hands.AddAsync(hand, cancellationToken);
            // Saving at once gives the new hand its generated Id, which ReplacePlayersAsync reads
            // right away. It also lets later lookups find the hand in the database. This save
            // flushes every other pending change in the context too, but inside an outer
            // transaction nothing becomes permanent until that transaction commits.
            await context.SaveChangesAsync(cancellationToken);
        }

        return hand;
    }

    /// <summary>
    /// Remaps all game/import hand references from duplicate players to the replacement's hand
    /// and deletes the duplicate players. Designed to run inside an external transaction —
    /// does NOT create its own transaction and does NOT clear the change tracker.
    /// </summary>
    /// <param name="context">Database context (caller owns this — do NOT use `using`)</param>
    /// <param name="players">Players to remove (duplicates of replacement)</param>
    /// <param name="replacement">The surviving player</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    internal async Task ReplacePlayersAsync(TTRatingDB context, List<PlayerModel> players, PlayerModel replacement, CancellationToken cancellationToken = default)
    {
        // An empty list makes no queries and saves nothing.
        if (players.Count == 0)
        {
            return;
        }

        // Each duplicate's Hands collection must already be loaded. Both the game check and the
        // per-player hand mapping are built from these collections.
        var handIds = players
            .SelectMany(p => p.Hands)
            .Select(h => h.Id)
            .ToArray();

        // Counts valuable games played between any duplicate's hands and the replacement's hands.
        // Example: duplicate hands {5, 6} and replacement hand {9}; a valuable game between hands
        // 5 and 9 gives a count of 1.
        var gamesCount = await SqlServicesBase.QueryGamesForBoth(context, replacement, handIds)
            .CountAsync(cancellationToken);

        if (gamesCount > 0)
        {
            // Thrown before any entity is modified, so a refused merge leaves the context
            // unchanged.
            throw new MergePlayersException(gamesCount);
        }

        foreach (var removingPlayer in players)
        {
            _logger.LogWarning($"Discovered duplicated player record: {removingPlayer} against existing {replacement}.");

            // Maps each duplicate hand Id to the replacement's hand of the same type. Example: the
            // duplicate's Rating hand 5 maps to the replacement's Rating hand 9, created on the
            // spot if it is missing. Every reassignment of hand Ids below looks up this
            // dictionary.
            var handMapping = new Dictionary<int, HandModel>(removingPlayer.Hands.Count);
            foreach (var hand in removingPlayer.Hands)
            {
                handMapping[hand.Id] = await GetOrCreatePlayerHandAsync(context, replacement.Id, hand.HandType, cancellationToken);
            }

            (await context.Games
                .Include(g => g.PlayerHand1)
                .Where(g => g.PlayerHand1.PlayerId == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(g => g.PlayerHand1Id = handMapping[g.PlayerHand1.Id].Id);

            (await context.Games
                .Include(g => g.PlayerHand2)
                .Where(g => g.PlayerHand2.PlayerId == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(g => g.PlayerHand2Id = handMapping[g.PlayerHand2.Id].Id);

            (await context.Games
                .Where(g => g.DiscardedById == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(g => g.DiscardedById = replacement.Id);

            (await context.Imports
                .Include(g => g.Hand)
                .Where(g => g.Hand.PlayerId == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(i => i.HandId = handMapping[i.Hand.Id].Id);

            (await context.Imports
                .Where(g => g.ImportedById == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(g => g.ImportedById = replacement.Id);

            (await context.Dialogs
                .Where(d => d.PlayerId == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(d =>
                {
                    // Dialogs moved to the replacement are also marked completed.
                    d.PlayerId = replacement.Id;
                    d.IsCompleted = true;
                });

            (await context.Chats
                .Where(ch => ch.LastMessagePlayerId == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(ch => ch.LastMessagePlayerId = replacement.Id);

            (await context.Chats
                .Where(c => c.Admins.Contains(removingPlayer) && !c.Admins.Any(a => a.Id == replacement.Id))
                .ToListAsync(cancellationToken))
                .ForEach(s => { if (!replacement.AdminChats.Contains(s)) replacement.AdminChats.Add(s); });

            (await context.RefreshTokens
                .Where(rt => rt.Player == removingPlayer)
                .ToListAsync(cancellationToken))
                .ForEach(rt => rt.Player = replacement);

            (await context.TelegramTokens
                .Where(tt => tt.Player == removingPlayer)
                .ToListAsync(cancellationToken))
                .ForEach(tt => tt.Player = replacement);

            // Token values already registered to the replacement are read first, so a duplicate's
            // row carrying the same value is deleted rather than moved. This keeps the replacement
            // from getting two rows for one token.
            var replacementTokens = await context.FcmTokens
                .Where(ft => ft.Player == replacement)
                .Select(ft => ft.Token)
                .ToListAsync(cancellationToken);

            var fcmTokens = await context.FcmTokens
                .Where(ft => ft.Player == removingPlayer)
                .ToListAsync(cancellationToken);
            foreach (var fcmToken in fcmTokens)
            {
                if (!replacementTokens.Contains(fcmToken.Token))
                {
                    fcmToken.Player = replacement;
                }
                else
                {
                    context.FcmTokens.Remove(fcmToken);
                }
            }

            (await context.ExceptionLogs
                .Where(el => el.Player == removingPlayer)
                .ToListAsync(cancellationToken))
                .ForEach(el => el.Player = replacement);

            (await context.ExternalTournaments
                .Where(t => t.ImportedById == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(t => t.ImportedById = replacement.Id);

            (await context.ExternalTournaments
                .Where(t => t.RevertedById == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(t => t.RevertedById = replacement.Id);

            // Tournament ownership, matches, participation and co-organizer rows need their own
            // merge rules and are handled separately.
            await ReassignTournamentReferencesAsync(context, removingPlayer, replacement, cancellationToken);

            (await context.Images
                .Where(img => img.PlayerId == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(img => img.PlayerId = replacement.Id);

            (await context.PrivateMessages
                .Where(pm => pm.SenderId == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(pm => pm.SenderId = replacement.Id);

            (await context.PrivateMessages
                .Where(pm => pm.RecipientId == removingPlayer.Id)
                .ToListAsync(cancellationToken))
                .ForEach(pm => pm.RecipientId = replacement.Id);

            // Chat membership rows are not edited in place. A replacement row is added where
            // needed and the duplicate's row is always removed.
            var playersChatsParticipants = await context.Set<PlayersChatsModel>()
                .Where(pc => pc.PlayersId == removingPlayer.Id)
                .ToListAsync(cancellationToken);

            foreach (var pc in playersChatsParticipants)
            {
                // Also checks tracked rows in Local, because a membership row added for an earlier
                // duplicate in this loop is not yet in the database.
                var replacementParticipates = await context.Set<PlayersChatsModel>()
                    .AnyAsync(x => x.PlayersId == replacement.Id && x.ChatsId == pc.ChatsId, cancellationToken)
                    || context.Set<PlayersChatsModel>().Local.Any(x => x.PlayersId == replacement.Id && x.ChatsId == pc.ChatsId);

                if (!replacementParticipates)
                {
                    context.Set<PlayersChatsModel>()
                        .Add(new PlayersChatsModel
                        {
                            PlayersId = replacement.Id,
                            Player = replacement,
                            ChatsId = pc.ChatsId,
                            Chat = pc.Chat
                        });
                }

                context.Set<PlayersChatsModel>().Remove(pc);
            }

            // Admins are included so that removing the duplicate from the loaded collection drops
            // it from each chat's admin list.
            var managedChats = await context.Chats
                .Include(ch => ch.Admins)
                .Where(ch => ch.Admins.Any(a => a.Id == removingPlayer.Id))
                .ToListAsync(cancellationToken);

            foreach (var ch in managedChats)
            {
                ch.Admins.Remove(removingPlayer);

                // Avoids adding the replacement twice to a chat it already administers.
                if (!ch.Admins.Any(a => a.Id == replacement.Id))
                {
                    ch.Admins.Add(replacement);
                }
            }

            // The delete is only tracked here. Like the other changes, it is written by the save
            // below or by a save inside a later GetOrCreatePlayerHandAsync call.
            context.Players.Remove(removingPlayer);
        }

        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Moves the duplicate's tournament references to the replacement. Rows that would become
    /// duplicates are merged or dropped: co-organizer rows, participants, their matches and their
    /// participation tokens. It only changes tracked entities and never saves, so the caller's save
    /// persists the changes.
    /// </summary>
    private static async Task ReassignTournamentReferencesAsync(
        TTRatingDB context,
        PlayerModel removingPlayer,
        PlayerModel replacement,
        CancellationToken cancellationToken)
    {
        // Organizer of tournaments — re-point all owned tournaments
        (await context.Tournaments
            .Where(t => t.OrganizerId == removingPlayer.Id)
            .ToListAsync(cancellationToken))
            .ForEach(t => t.OrganizerId = replacement.Id);

        // SubmittedBy / ConfirmedBy on tournament matches (nullable — just re-point)
        (await context.TournamentMatches
            .Where(m => m.SubmittedById == removingPlayer.Id)
            .ToListAsync(cancellationToken))
            .ForEach(m => m.SubmittedById = replacement.Id);

        (await context.TournamentMatches
            .Where(m => m.ConfirmedById == removingPlayer.Id)
            .ToListAsync(cancellationToken))
            .ForEach(m => m.ConfirmedById = replacement.Id);

        // Participation tokens — re-point
        (await context.TournamentParticipationTokens
            .Where(pt => pt.PlayerId == removingPlayer.Id)
            .ToListAsync(cancellationToken))
            .ForEach(pt => pt.PlayerId = replacement.Id);

        // Co-organizers — drop duplicate-of-replacement rows, otherwise re-point
        var sourceCoOrgs = await context.TournamentCoOrganizers
            .Where(c => c.PlayerId == removingPlayer.Id)
            .ToListAsync(cancellationToken);

        if (sourceCoOrgs.Count > 0)
        {
            // Collects the tournaments the duplicate co-organizes, so that only the replacement's
            // co-organizer rows in those tournaments are loaded.
            var coOrgTournamentIds = sourceCoOrgs.Select(c => c.TournamentId).ToList();
            var destCoOrgs = await context.TournamentCoOrganizers
                .Where(c => c.PlayerId == replacement.Id && coOrgTournamentIds.Contains(c.TournamentId))
                .ToListAsync(cancellationToken);
            // ToDictionary throws if the replacement has two co-organizer rows in the same
            // tournament.
            var destCoOrgByTournament = destCoOrgs.ToDictionary(c => c.TournamentId);

            foreach (var sourceCoOrg in sourceCoOrgs)
            {
                // If replacement is now the organizer of that tournament, drop the co-org row entirely.
                if (await context.Tournaments
                        .AnyAsync(t => t.Id == sourceCoOrg.TournamentId && t.OrganizerId == replacement.Id, cancellationToken))
                {
                    // The row is removed and the loop moves on to the next co-organizer row.
                    context.TournamentCoOrganizers.Remove(sourceCoOrg);
                    continue;
                }

                if (destCoOrgByTournament.TryGetValue(sourceCoOrg.TournamentId, out var destCoOrg))
                {
                    // The surviving row keeps the finish permission if either row had it: false
                    // combined with true gives true.
                    destCoOrg.CanFinish = destCoOrg.CanFinish || sourceCoOrg.CanFinish;
                    context.TournamentCoOrganizers.Remove(sourceCoOrg);
                }
                else
                {
                    // With no competing row for that tournament, the duplicate's row is simply
                    // handed to the replacement.
                    sourceCoOrg.PlayerId = replacement.Id;
                }
            }
        }

        // Tournament participants — player-attached rows only; external ones don't belong to a player.
        var sourceParticipants = await context.TournamentParticipants
            .Where(p => p.PlayerId == removingPlayer.Id)
            .ToListAsync(cancellationToken);

        if (sourceParticipants.Count == 0)
        {
            // With no participant rows, nothing below applies.
            return;
        }

        var sourceTournamentIds = sourceParticipants.Select(p => p.TournamentId).ToList();
        var destParticipants = await context.TournamentParticipants
            .Where(p => p.PlayerId == replacement.Id && sourceTournamentIds.Contains(p.TournamentId))
            .ToListAsync(cancellationToken);
        // Tracked rows in Local are added because participants re-pointed to the replacement in
        // this context are not yet saved. Union drops the instances that appear in both lists.
        // ToDictionary still throws if two distinct rows share a tournament.
        var destParticipantByTournament = destParticipants
            .Union(context.TournamentParticipants.Local.Where(p => p.PlayerId == replacement.Id && sourceTournamentIds.Contains(p.TournamentId)))
            .ToDictionary(p => p.TournamentId);

        foreach (var sourceParticipant in sourceParticipants)
        {
            // The replacement is not in this tournament, so the duplicate's participant row is
            // re-pointed and keeps its matches and tokens.
            if (!destParticipantByTournament.TryGetValue(sourceParticipant.TournamentId, out var destParticipant))
            {
                sourceParticipant.PlayerId = replacement.Id;
                continue;
            }

            // Both participants in the same tournament — remap or drop matches that would collide.
            var matches = await context.TournamentMatches
                .Where(m => m.Participant1Id == sourceParticipant.Id
                          || m.Participant2Id == sourceParticipant.Id
                          || m.WalkoverWinnerId == sourceParticipant.Id)
                .ToListAsync(cancellationToken);

            foreach (var match in matches)
            {
                // Example: a match between source participant 10 and destination participant 20
                // would become 20 against 20 after remapping, so it is deleted instead.
                var wouldBeSelfMatch =
                    (match.Participant1Id == sourceParticipant.Id && match.Participant2Id == destParticipant.Id)
                    || (match.Participant2Id == sourceParticipant.Id && match.Participant1Id == destParticipant.Id);

                if (wouldBeSelfMatch)
                {
                    context.TournamentMatches.Remove(match);
                    continue;
                }

                // The three fields are checked separately, so a match where the source is both a
                // player and the walkover winner gets all of its references updated.
                if (match.Participant1Id == sourceParticipant.Id) match.Participant1Id = destParticipant.Id;
                if (match.Participant2Id == sourceParticipant.Id) match.Participant2Id = destParticipant.Id;
                if (match.WalkoverWinnerId == sourceParticipant.Id) match.WalkoverWinnerId = destParticipant.Id;
            }

            // Tokens: at most one per participant. If destination already has one, drop source's; otherwise re-point.
            var destinationHasToken = await context.TournamentParticipationTokens
                .AnyAsync(pt => pt.ParticipantId == destParticipant.Id, cancellationToken);

            var sourceTokens = await context.TournamentParticipationTokens
                .Where(pt => pt.ParticipantId == sourceParticipant.Id)
                .ToListAsync(cancellationToken);

            // At most one token survives for the destination participant. Example: the destination
            // has none and the source has two, so the first token moves and the second is deleted.
            foreach (var token in sourceTokens)
            {
                if (destinationHasToken)
                {
                    context.TournamentParticipationTokens.Remove(token);
                }
                else
                {
                    token.ParticipantId = destParticipant.Id;
                    destinationHasToken = true;
                }
            }

            // The source participant is removed only after its matches and tokens have been moved
            // off it.
            context.TournamentParticipants.Remove(sourceParticipant);
        }
    }

    /// <summary>
    /// Builds an unexecuted query for valuable games in which one hand is in hand1Ids and the other
    /// belongs to player2, in either seat order. player2.Hands must be loaded. An empty hand1Ids
    /// matches no games.
    /// </summary>
    internal static IQueryable<GameModel> QueryGamesForBoth(TTRatingDB context, PlayerModel player2, params int[] hand1Ids)
    {
        var hands = player2.Hands.Select(h => h.Id).ToList();

        var hand1IdsList = hand1Ids.ToList();
        return context.Games.Where(g =>
            ((hand1IdsList.Contains(g.PlayerHand1Id) && hands.Contains(g.PlayerHand2Id)) ||
             (hand1IdsList.Contains(g.PlayerHand2Id) && hands.Contains(g.PlayerHand1Id)))
            && g.IsValuable);
    }
}
