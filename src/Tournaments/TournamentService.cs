/*
 * Carries out organizer and player actions on tournaments: stage settings, the recap, the
 * co-organizer roster, registration and roster edits, settings updates, start, cancellation,
 * finishing and table management. Each public method loads the tournament through the repository
 * and runs its permission and status checks in a fixed order. The first check that fails comes
 * back as a TournamentServiceError and nothing is written. After a successful write a method
 * usually broadcasts through NotifyDataChanged, refreshes or edits the chat announcement, and
 * reloads the tournament so the caller gets stored state. Push sends run detached with
 * CancellationToken.None and only log their failures, so they cannot fail the request.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using ALDENO.Cache;
using ALDENO.Core;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Notifications;
using ALDENO.PushNotifications;
using ALDENO.RatingSystems;
using ALDENO.Services;
using ALDENO.Tournaments.Schedulers;
using Types = ALDENO.Types;

namespace ALDENO.Tournaments;

public partial class TournamentService : ITournamentService
{
    /// <summary>
    /// Tournament, participant, co-organizer and match reads and writes go through this repository.
    /// Most methods read from it again after writing so the caller receives persisted data.
    /// </summary>
    private readonly ITournamentRepository _tournamentProvider;
    private readonly ILogger<TournamentService> _logger;
    /// <summary>
    /// Every current-time reading below comes from this provider. It is used for past-date and
    /// deadline checks and for CreatedAt and UpdatedAt stamps.
    /// </summary>
    private readonly TimeProvider _timeProvider;
    private readonly BracketProgression _matchAdvancer;
    private readonly IDbService _dbService;
    private readonly IRatingCalculator _ratingSystem;
    private readonly IGameRepository _gameRepository;
    /// <summary>
    /// Sends the FCM pushes for co-organizer changes, participation resets and cancellations. Each
    /// send is started detached and given CancellationToken.None.
    /// </summary>
    private readonly IFcmNotificationService _notificationService;
    /// <summary>
    /// Fanned out in DispatchMatchCalledAsync for match calls. An empty sequence is allowed and
    /// simply sends nothing.
    /// </summary>
    private readonly IEnumerable<INotificationService> _downstreamNotificationServices;
    private readonly ITelegramBotClient _botClient;
    private readonly BotSettings _settings;
    private readonly IPlayerRepository _playerRepository;
    private readonly ITournamentRefreshDebouncer _refreshDebouncer;
    private readonly IChatService _chatService;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly GameMessageGenerator _gameMessageGenerator;
    /// <summary>Optional: without a read cache nothing needs invalidating.</summary>
    private readonly ITournamentReadCache? _readCache;

    /// <summary>
    /// Stores the dependencies without calling any of them. readCache stays null when the caller
    /// passes nothing for it.
    /// </summary>
    public TournamentService(
        ITournamentRepository tournamentProvider,
        ILogger<TournamentService> logger,
        TimeProvider timeProvider,
        BracketProgression matchAdvancer,
        IDbService dbService,
        IRatingCalculator ratingSystem,
        IGameRepository gameRepository,
        IFcmNotificationService notificationService,
        IEnumerable<INotificationService> downstreamNotificationServices,
        ITelegramBotClient botClient,
        BotSettings settings,
        IPlayerRepository playerRepository,
        ITournamentRefreshDebouncer refreshDebouncer,
        IChatService chatService,
        IServiceScopeFactory scopeFactory,
        GameMessageGenerator gameMessageGenerator,
        ITournamentReadCache? readCache = null)
    {
        _tournamentProvider = tournamentProvider;
        _logger = logger;
        _timeProvider = timeProvider;
        _matchAdvancer = matchAdvancer;
        _dbService = dbService;
        _ratingSystem = ratingSystem;
        _gameRepository = gameRepository;
        _notificationService = notificationService;
        _downstreamNotificationServices = downstreamNotificationServices;
        _botClient = botClient;
        _settings = settings;
        _playerRepository = playerRepository;
        _refreshDebouncer = refreshDebouncer;
        _chatService = chatService;
        _scopeFactory = scopeFactory;
        _gameMessageGenerator = gameMessageGenerator;
        _readCache = readCache;
    }

    // ─────────────────────────────────────────────────────────
    //  Stage format settings (organizer only)
    // ─────────────────────────────────────────────────────────

    /// <summary>
    /// Updates the best-of-N (<c>SetsToWin</c>) of one stage of an active tournament. Allowed for
    /// organizers and the tournament's own organizer. The stage must exist in the tournament's format.
    /// </summary>
    public async Task<(TournamentModel? tournament, TournamentServiceError? error)> SetStageSetsAsync(
        int tournamentId,
        int requesterId,
        bool isOrganizer,
        Types.TournamentStage stage,
        byte setsToWin,
        CancellationToken ct = default)
    {
        // Read without asking for participants, because only status, organizer and format are
        // needed for the checks below.
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }

        // Access comes from either the caller-supplied isOrganizer flag or being this tournament's
        // own organizer. Co-organizers are not consulted here.
        var isTournamentOrganizer = tournament.OrganizerId == requesterId;
        if (!isOrganizer && !isTournamentOrganizer)
        {
            return (null, TournamentServiceError.Forbidden);
        }
        if (tournament.Status != Types.TournamentStatus.Active)
        {
            return (null, TournamentServiceError.TournamentNotActive);
        }
        // The value must lie in 1..5. For example, 3 means three sets are needed to win the match,
        // while 0 or 6 yields SetsOutOfRange.
        if (setsToWin < 1 || setsToWin > 5)
        {
            return (null, TournamentServiceError.SetsOutOfRange);
        }
        // Checked last, after status and range, so a bad value on a stage outside the format
        // reports SetsOutOfRange first.
        if (!StageExistsInFormat(tournament, stage))
        {
            return (null, TournamentServiceError.StageNotInFormat);
        }

        // A null result means the tournament row disappeared between the read above and this
        // write, which is reported as not found.
        var updated = await _tournamentProvider.SetStageSetsAsync(tournamentId, stage, setsToWin, ct);
        if (updated == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }

        // The broadcast follows a successful write. The reload below only shapes the return value.
        NotifyDataChanged(tournamentId, TournamentChange.Settings);

        // Reloaded so the returned model carries the new stage setting. If the reload finds
        // nothing, the repository's update result is returned instead.
        var fresh = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct) ?? updated;
        return (fresh, null);
    }

    /// <summary>
    /// Saves (or clears) the tournament recap. Organizer only, and the tournament must be
    /// <see cref="Types.TournamentStatus.Finished"/>.
    /// </summary>
    public async Task<(TournamentModel? tournament, TournamentServiceError? error)> SetRecapAsync(
        int tournamentId,
        int requesterId,
        bool isOrganizer,
        string? recap,
        CancellationToken ct = default)
    {
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }
        // Same access rule as SetStageSetsAsync: either the isOrganizer flag or owning this
        // tournament.
        if (!isOrganizer && tournament.OrganizerId != requesterId)
        {
            return (null, TournamentServiceError.Forbidden);
        }
        // Only a Finished tournament accepts a recap. Draft, Registration, Active or Cancelled all
        // yield InvalidStatus.
        if (tournament.Status != Types.TournamentStatus.Finished)
        {
            return (null, TournamentServiceError.InvalidStatus);
        }

        // Null, empty or whitespace-only input clears the recap. Any other text loses its
        // surrounding whitespace, so "  Great day " is stored as "Great day".
        var normalized = string.IsNullOrWhiteSpace(recap) ? null : recap.Trim();
        // The write's result is not inspected. That is why the reload below falls back to the
        // tournament read at the start.
        await _tournamentProvider.SetRecapAsync(tournamentId, normalized, ct);

        NotifyDataChanged(tournamentId, TournamentChange.Settings);

        var fresh = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct) ?? tournament;
        return (fresh, null);
    }

    // ─────────────────────────────────────────────────────────
    //  Roster edit rights
    // ─────────────────────────────────────────────────────────

    /// <summary>True if the caller is the organizer, an admin, or a co-organizer.</summary>
    private static bool CanManage(TournamentModel tournament, int requesterId, bool isAdmin)
    {
        // The admin flag is tested first, so the co-organizer scan is skipped for admins. A
        // co-organizer qualifies here whatever its CanFinish right.
        return isAdmin
               || tournament.OrganizerId == requesterId
               || tournament.CoOrganizers.Any(c => c.PlayerId == requesterId);
    }

    /// <summary>True if the caller may edit the tournament roster (organizer or admin).
    /// Co-organizers never edit the roster.</summary>
    private static bool CanManageRoster(TournamentModel tournament, int requesterId, bool isAdmin)
    {
        // Used for co-organizer edits and participant roster edits. A co-organizer without the
        // admin flag always falls through to false.
        return isAdmin || tournament.OrganizerId == requesterId;
    }

    /// <summary>True if the caller may finish a tournament: the organizer, an admin,
    /// or a co-organizer holding the <c>can_finish</c> right.</summary>
    private static bool CanFinish(TournamentModel tournament, int requesterId, bool isAdmin)
    {
        // A co-organizer listed with CanFinish false is refused. FinishTournamentAsync then
        // returns FinishNotAllowed for that player.
        return isAdmin
               || tournament.OrganizerId == requesterId
               || tournament.CoOrganizers.Any(c => c.PlayerId == requesterId && c.CanFinish);
    }

    /// <summary>
    /// Co-organizer edits (adding co-organizers, flipping rights) are allowed only while a
    /// tournament is still being composed, before it starts.
    /// </summary>
    private static bool AllowsCoOrganizerEdit(Types.TournamentStatus status)
    {
        // Active, Finished and Cancelled return false, so co-organizer changes after the start
        // yield InvalidStatus.
        return status is
            Types.TournamentStatus.Draft or
            Types.TournamentStatus.Registration;
    }

    // ─────────────────────────────────────────────────────────
    //  Co-organizers
    // ─────────────────────────────────────────────────────────

    /// <summary>Adds a co-organizer (organizer/admin only), or upserts its rights when the
    /// player is already one. The organizer themselves and external/guest accounts are not
    /// eligible.</summary>
    public async Task<(TournamentModel? tournament, TournamentServiceError? error)> AddCoOrganizerAsync(
        int tournamentId,
        int requesterId,
        bool isAdmin,
        int playerId,
        bool canFinish,
        CancellationToken ct = default)
    {
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }
        // Only the organizer or an admin passes. Co-organizers cannot add other co-organizers.
        if (!CanManageRoster(tournament, requesterId, isAdmin))
        {
            return (null, TournamentServiceError.Forbidden);
        }
        if (!AllowsCoOrganizerEdit(tournament.Status))
        {
            return (null, TournamentServiceError.InvalidStatus);
        }
        // The organizer is refused before any player lookup is made.
        if (playerId == tournament.OrganizerId)
        {
            return (null, TournamentServiceError.CoOrganizerNotEligible);
        }

        var player = await _playerRepository.GetPlayerAsync(playerId, cancellationToken: ct);
        // An unknown player id gets the same error as an external or guest account.
        if (player == null || player.IsExternalOrGuest)
        {
            return (null, TournamentServiceError.CoOrganizerNotEligible);
        }

        // The cap of five applies only to new entries. With five co-organizers, updating one of
        // them still passes, while adding a sixth yields CoOrganizerLimitReached.
        var existing = tournament.CoOrganizers.FirstOrDefault(c => c.PlayerId == playerId);
        if (existing == null && tournament.CoOrganizers.Count >= 5)
        {
            return (null, TournamentServiceError.CoOrganizerLimitReached);
        }

        // The upsert runs even when nothing changes. The branches below decide only whether to
        // push and broadcast.
        await _tournamentProvider.AddOrUpdateCoOrganizerAsync(tournamentId, playerId, canFinish, ct);

        // Notify only on real changes: a brand-new assignment or a flipped finish right.
        if (existing == null)
        {
            DispatchCoOrganizerNotification(CoOrganizerNotificationKind.Assigned, playerId, tournamentId, tournament.Name, canFinish);
            NotifyDataChanged(tournamentId, TournamentChange.Settings);
        }
        else if (existing.CanFinish != canFinish)
        {
            DispatchCoOrganizerNotification(CoOrganizerNotificationKind.RightChanged, playerId, tournamentId, tournament.Name, canFinish);
            NotifyDataChanged(tournamentId, TournamentChange.Settings);
        }

        // Reloaded with participants so the caller sees the stored co-organizer list and rights.
        var updated = await _tournamentProvider.GetTournamentAsync(
            tournamentId, includeParticipants: true, cancellationToken: ct);
        return (updated, null);
    }

    /// <summary>Flips a co-organizer's finish right (organizer/admin only).</summary>
    public async Task<(TournamentModel? tournament, TournamentServiceError? error)> SetCoOrganizerCanFinishAsync(
        int tournamentId,
        int requesterId,
        bool isAdmin,
        int playerId,
        bool canFinish,
        CancellationToken ct = default)
    {
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }
        if (!CanManageRoster(tournament, requesterId, isAdmin))
        {
            return (null, TournamentServiceError.Forbidden);
        }
        if (!AllowsCoOrganizerEdit(tournament.Status))
        {
            return (null, TournamentServiceError.InvalidStatus);
        }
        // Looked up in the roster loaded above. A player who is not a co-organizer yields
        // CoOrganizerNotFound before any write.
        var existing = tournament.CoOrganizers.FirstOrDefault(c => c.PlayerId == playerId);
        if (existing == null)
        {
            return (null, TournamentServiceError.CoOrganizerNotFound);
        }

        // When the requested value equals the stored one there is no write, push or broadcast, but
        // the refreshed tournament is still returned.
        if (existing.CanFinish != canFinish)
        {
            var updated = await _tournamentProvider.SetCoOrganizerCanFinishAsync(tournamentId, playerId, canFinish, ct);
            // A null result means the co-organizer row vanished after the read above.
            if (updated == null)
            {
                return (null, TournamentServiceError.CoOrganizerNotFound);
            }
            DispatchCoOrganizerNotification(CoOrganizerNotificationKind.RightChanged, playerId, tournamentId, tournament.Name, canFinish);
            NotifyDataChanged(tournamentId, TournamentChange.Settings);
        }

        var refreshed = await _tournamentProvider.GetTournamentAsync(
            tournamentId, includeParticipants: true, cancellationToken: ct);
        return (refreshed, null);
    }

    /// <summary>Removes a co-organizer (organizer/admin only).</summary>
    public async Task<(TournamentModel? tournament, TournamentServiceError? error)> RemoveCoOrganizerAsync(
        int tournamentId,
        int requesterId,
        bool isAdmin,
        int playerId,
        CancellationToken ct = default)
    {
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }
        if (!CanManageRoster(tournament, requesterId, isAdmin))
        {
            return (null, TournamentServiceError.Forbidden);
        }
        if (!AllowsCoOrganizerEdit(tournament.Status))
        {
            return (null, TournamentServiceError.InvalidStatus);
        }

        // The repository's boolean decides the outcome. False means the player was not a
        // co-organizer, so no push or broadcast happens.
        var removed = await _tournamentProvider.RemoveCoOrganizerAsync(tournamentId, playerId, ct);
        if (!removed)
        {
            return (null, TournamentServiceError.CoOrganizerNotFound);
        }

        // canFinish is passed as false only to fill the parameter. The Removed branch of the
        // dispatcher does not forward it.
        DispatchCoOrganizerNotification(CoOrganizerNotificationKind.Removed, playerId, tournamentId, tournament.Name, canFinish: false);
        NotifyDataChanged(tournamentId, TournamentChange.Settings);

        var updated = await _tournamentProvider.GetTournamentAsync(
            tournamentId, includeParticipants: true, cancellationToken: ct);
        return (updated, null);
    }

    /// <summary>
    /// Normalizes and validates a desired co-organizer roster: duplicate player ids collapse
    /// (last entry wins, keeping the first occurrence's position); ineligible ids — the
    /// organizer or external/guest accounts — are rejected; and at most five distinct ids
    /// are allowed. An empty list is valid — it clears the roster.
    /// </summary>
    private async Task<(IReadOnlyList<CoOrganizerInput>? normalized, TournamentServiceError? error)> ValidateCoOrganizerRosterAsync(
        int organizerId,
        IReadOnlyList<CoOrganizerInput> desired,
        CancellationToken ct)
    {
        // Dictionary: last occurrence of a playerId wins; List records first-occurrence order.
        var byPlayer = new Dictionary<int, CoOrganizerInput>();
        // Holds ids in the order of their first occurrence, so the normalized output keeps the
        // caller's ordering.
        var order = new List<int>();
        // Example: the input (7,false), (9,true), (7,true) gives order [7, 9] and byPlayer 7→true,
        // so the result is (7,true), (9,true).
        foreach (var entry in desired)
        {
            if (!byPlayer.ContainsKey(entry.PlayerId))
            {
                order.Add(entry.PlayerId);
            }
            byPlayer[entry.PlayerId] = entry;
        }

        // The limit is counted on distinct ids before any lookup, so six distinct ids fail without
        // touching the player repository.
        if (byPlayer.Count > 5)
        {
            return (null, TournamentServiceError.CoOrganizerLimitReached);
        }

        // Walks the ids in first-occurrence order and stops at the first ineligible one. The
        // organizer's own id is refused without a lookup.
        foreach (var playerId in order)
        {
            if (playerId == organizerId)
            {
                return (null, TournamentServiceError.CoOrganizerNotEligible);
            }

            var player = await _playerRepository.GetPlayerAsync(playerId, cancellationToken: ct);
            if (player == null || player.IsExternalOrGuest)
            {
                return (null, TournamentServiceError.CoOrganizerNotEligible);
            }
        }

        // Rebuilds the list in first-occurrence order, using the values of the last entry seen for
        // each id.
        var normalized = order.Select(id => byPlayer[id]).ToList();
        return (normalized, null);
    }

    /// <summary>
    /// Applies the already-validated roster to persistence. No per-entry validation happens
    /// here. Returns true when something actually changed (used to decide whether to
    /// broadcast the Settings change event).
    /// </summary>
    private async Task<bool> ApplyCoOrganizerRosterAsync(
        TournamentModel tournament,
        IReadOnlyList<CoOrganizerInput> desired,
        CancellationToken ct)
    {
        // Snapshot of current rights keyed by player id, taken from the model passed in. The loops
        // below compare against the state as loaded, not against their own writes.
        var wasCoOrg = tournament.CoOrganizers
            .ToDictionary(c => c.PlayerId, c => c.CanFinish);
        // Ids to keep. Any current co-organizer whose id is absent from this set is removed in the
        // second loop.
        var desiredIds = desired.Select(d => d.PlayerId).ToHashSet();
        var changed = false;

        // Additions and right changes are written before removals. An entry already present with
        // the same right produces no write and no push.
        foreach (var entry in desired)
        {
            if (!wasCoOrg.TryGetValue(entry.PlayerId, out var currentCanFinish))
            {
                await _tournamentProvider.AddOrUpdateCoOrganizerAsync(tournament.Id, entry.PlayerId, entry.CanFinish, ct);
                DispatchCoOrganizerNotification(CoOrganizerNotificationKind.Assigned, entry.PlayerId, tournament.Id, tournament.Name, entry.CanFinish);
                changed = true;
            }
            else if (currentCanFinish != entry.CanFinish)
            {
                await _tournamentProvider.SetCoOrganizerCanFinishAsync(tournament.Id, entry.PlayerId, entry.CanFinish, ct);
                DispatchCoOrganizerNotification(CoOrganizerNotificationKind.RightChanged, entry.PlayerId, tournament.Id, tournament.Name, entry.CanFinish);
                changed = true;
            }
        }

        // Removes each current co-organizer missing from the desired list. An empty desired list
        // therefore removes all of them.
        foreach (var existing in tournament.CoOrganizers)
        {
            if (!desiredIds.Contains(existing.PlayerId))
            {
                await _tournamentProvider.RemoveCoOrganizerAsync(tournament.Id, existing.PlayerId, ct);
                DispatchCoOrganizerNotification(CoOrganizerNotificationKind.Removed, existing.PlayerId, tournament.Id, tournament.Name, canFinish: false);
                changed = true;
            }
        }

        return changed;
    }

    /// <summary>
    /// Fire-and-forget FCM notification for a co-organizer change. Runs on a detached task
    /// owning a <see cref="CancellationToken.None"/> token (the request token would be
    /// cancelled the moment the endpoint returns — same rationale as
    /// <see cref="FireAndForget"/>) and swallows its own failures so a notification error
    /// never fails the HTTP request that triggered the change.
    /// </summary>
    private void DispatchCoOrganizerNotification(
        CoOrganizerNotificationKind kind,
        int playerId,
        int tournamentId,
        string? tournamentName,
        bool canFinish)
    {
        // Task.Run detaches the send from the request. The discarded task is never awaited, so the
        // catch below is the only place its failure surfaces.
        _ = Task.Run(async () =>
        {
            try
            {
                switch (kind)
                {
                    case CoOrganizerNotificationKind.Assigned:
                        await _notificationService.SendCoOrganizerAssignedNotificationAsync(
                            playerId, tournamentId, tournamentName, canFinish, CancellationToken.None);
                        break;
                    case CoOrganizerNotificationKind.Removed:
                        await _notificationService.SendCoOrganizerRemovedNotificationAsync(
                            playerId, tournamentId, tournamentName, CancellationToken.None);
                        break;
                    // The default branch covers RightChanged and any other kind value.
                    default:
                        await _notificationService.SendCoOrganizerRightChangedNotificationAsync(
                            playerId, tournamentId, tournamentName, canFinish, CancellationToken.None);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error sending co-organizer notification (fire-and-forget)");
            }
        }, CancellationToken.None);
    }

    // ─────────────────────────────────────────────────────────
    //  Stage format / set-score helpers
    // ─────────────────────────────────────────────────────────

    /// <summary>
    /// Returns true when <paramref name="stage"/> is part of the tournament's format. A missing
    /// Schema falls back to the legacy <c>TournamentType</c> mapping.
    /// </summary>
    private static bool StageExistsInFormat(TournamentModel tournament, Types.TournamentStage stage)
    {
        // Flags come from the schema's type when it resolves. Otherwise the legacy TournamentType
        // is mapped to a format and looked up.
        var flags = TournamentFormatCatalog.GetFlags(tournament.Schema?.Type)
                    ?? (tournament.TournamentType is { } legacy
                        ? TournamentFormatCatalog.GetFlags(TournamentFormatCatalog.FromTournamentType(legacy))
                        : null);
        // If no format resolves at all, no stage is accepted.
        if (flags is not { } format)
        {
            return false;
        }
        // A groups format also counts as having a bracket stage. For example, Groups true and
        // Bracket false accepts Groups and Bracket but rejects Single.
        return stage switch
        {
            Types.TournamentStage.Single => !format.Groups && !format.Bracket,
            Types.TournamentStage.Groups => format.Groups,
            Types.TournamentStage.Bracket => format.Groups || format.Bracket,
            _ => false,
        };
    }

    /// <summary>
    /// Maximum permitted score for one set: 5 for one-day-format tournaments, 10 otherwise.
    /// </summary>
    private static int MaxMatchScore(TournamentModel tournament) => tournament.IsOneDayFormat ? 5 : 10;

    /// <summary>True when either participant's set score is outside <c>0..MaxMatchScore</c>.</summary>
    private static bool IsScoreOutOfRange(TournamentModel tournament, decimal score1, decimal score2)
    {
        // Bounds are inclusive and scores are decimals. In a one-day format 5 passes but 5.5 or -1
        // is out of range; otherwise the upper limit is 10.
        var max = MaxMatchScore(tournament);
        return score1 < 0 || score2 < 0 || score1 > max || score2 > max;
    }

    // ─────────────────────────────────────────────────────────
    //  Call to table (organizer only)
    // ─────────────────────────────────────────────────────────

    /// <summary>Matches still in progress still occupy their table.</summary>
    private static bool IsLiveOnTable(Types.TournamentMatchStatus status)
        => status is Types.TournamentMatchStatus.Called
                  or Types.TournamentMatchStatus.Active
                  or Types.TournamentMatchStatus.InProgress;

    /// <summary>
    /// True when the requested table exists within the tournament's physical capacity.
    /// <para>
    /// <c>TablesCount</c> is the number of physical tables; a null or zero value means the
    /// count was never set, in which case any table number from 1 up is accepted.
    /// </para>
    /// </summary>
    private static bool IsTableWithinCapacity(TournamentModel tournament, byte tableNumber)
        => tableNumber >= 1
           && (tournament.TablesCount is null or 0
               || tableNumber <= tournament.TablesCount.Value);

    /// <summary>True when some live match of the tournament already occupies the table.</summary>
    private static bool IsTableOccupied(IEnumerable<TournamentMatchModel> matches, byte tableNumber)
        => matches.Any(m => m.TableNumber == tableNumber && IsLiveOnTable(m.Status));

    /// <summary>
    /// True when either participant of <paramref name="match"/> is already playing in another
    /// live match of the same tournament — a player cannot be at two tables at once.
    /// </summary>
    private static bool AreParticipantsBusy(IEnumerable<TournamentMatchModel> matches, TournamentMatchModel match)
    {
        // Collects the match's non-null participant ids. A match with both sides still empty
        // cannot clash with anything.
        var sides = new HashSet<int>((new[] { match.Participant1Id, match.Participant2Id })
            .Where(id => id.HasValue)
            .Select(id => id!.Value));
        if (sides.Count == 0)
        {
            return false;
        }
        // Any live match sharing either id counts, whichever side the player holds there. For
        // example, participant 4 playing as Participant2 on table 1 makes a 4-versus-9 match busy.
        // The sequence is checked as given, including the match itself if it is present.
        return matches.Any(m => IsLiveOnTable(m.Status)
            && ((m.Participant1Id is { } a && sides.Contains(a))
                || (m.Participant2Id is { } b && sides.Contains(b))));
    }

    /// <summary>
    /// Personalized push for both players of a called match. The opponent's display name is
    /// the linked player's custom name, otherwise the player's name. Fire-and-forget per
    /// player so a push or socket failure never fails the assignment.
    /// </summary>
    private void NotifyMatchCalled(TournamentModel tournament, TournamentMatchModel match)
    {
        // Each player is told the other side's name: CustomName first, then Name, then an empty
        // string when the participant or its player is not loaded.
        var opponentForP1 = match.Participant2?.Player?.CustomName
                            ?? match.Participant2?.Player?.Name
                            ?? string.Empty;
        var opponentForP2 = match.Participant1?.Player?.CustomName
                            ?? match.Participant1?.Player?.Name
                            ?? string.Empty;
        // A match without a table number is reported as table 0.
        var tableNumber = match.TableNumber ?? (byte)0;
        // The weak-hand flags are crossed as well: player 1 learns whether player 2 plays the weak
        // hand, and the reverse.
        var p2WeakHand = match.Participant2?.HandType == Types.HandType.Weak;
        var p1WeakHand = match.Participant1?.HandType == Types.HandType.Weak;

        // Each present participant gets a separate dispatch, so one player's failure does not stop
        // the other's. A missing side is skipped.
        if (match.Participant1 is { } p1)
        {
            FireAndForget(
                DispatchMatchCalledAsync(tournament.Id, match.Id, p1.PlayerId, tableNumber, opponentForP1, p2WeakHand),
                "send match-call notification to player {PlayerId} for tournament {TournamentId}",
                p1.PlayerId, tournament.Id);
        }
        if (match.Participant2 is { } p2)
        {
            FireAndForget(
                DispatchMatchCalledAsync(tournament.Id, match.Id, p2.PlayerId, tableNumber, opponentForP2, p1WeakHand),
                "send match-call notification to player {PlayerId} for tournament {TournamentId}",
                p2.PlayerId, tournament.Id);
        }

        // The broadcast runs right after the dispatches are started, without waiting for them to
        // finish.
        NotifyDataChanged(tournament.Id, TournamentChange.MatchCall);
    }

    private Task DispatchMatchCalledAsync(int tournamentId, int matchId, int playerId,
        byte tableNumber, string opponentName, bool opponentPlaysWeakHand)
    {
        // All services in _downstreamNotificationServices are started together. If any one of them throws, the combined task
        // faults, but the other sends still run to completion. If _downstreamNotificationServices is empty, the result is an
        // already-completed task and nothing is logged.
        return Task.WhenAll(_downstreamNotificationServices.Select(service =>
            service.NotifyMatchCalledAsync(tournamentId, matchId, playerId, tableNumber, opponentName,
                opponentPlaysWeakHand, CancellationToken.None)));
    }

    /// <summary>
    /// Logs any failure of a push dispatch that runs off the request path. The request
    /// cancellation token must never be passed along: the call usually outlives the HTTP
    /// request that triggered it, so tokens are always <see cref="CancellationToken.None"/>.
    /// </summary>
    private void FireAndForget(Task task, string failureFormat, params object[] failureArgs)
    {
        // These flags leave only the faulted case, so a warning is written only when the task
        // failed. Reading t.Exception also marks the exception as observed. The message is "Failed
        // to " plus the given template, with failureArgs filling its placeholders. The caller
        // creates the task; this method only attaches the logging.
        task.ContinueWith(t => _logger.LogWarning(t.Exception, "Failed to " + failureFormat, failureArgs),
            CancellationToken.None, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    // ─────────────────────────────────────────────────────────
    //  Creation and registration
    // ─────────────────────────────────────────────────────────

    /// <summary>Live statuses of a tournament in which the roster may still change.</summary>
    private static bool IsBeforeStart(Types.TournamentStatus status) =>
        status is Types.TournamentStatus.Draft or Types.TournamentStatus.Registration;

    /// <summary>
    /// Soft-removed participants, whose RemovedAt is set, do not count toward the cap.
    /// </summary>
    private static int ActiveParticipantCount(TournamentModel tournament) =>
        tournament.Participants.Count(p => p.RemovedAt == null);

    /// <summary>
    /// No MaxParticipants means the tournament is never full. With a cap of 8, eight active
    /// participants make it full, so a ninth add yields TournamentFull.
    /// </summary>
    private static bool IsFull(TournamentModel tournament) =>
        tournament.MaxParticipants is { } max && ActiveParticipantCount(tournament) >= max;

    /// <summary>
    /// Null is allowed and means no seed rating. The bounds are inclusive, so 0 and 5000 pass while
    /// -1 and 5001 fail.
    /// </summary>
    private static bool IsSeedRatingOutOfRange(int? seedRating) => seedRating is < 0 or > 5000;

    /// <summary>
    /// Creates a tournament with its optional co-organizers. The name is required, and so is a
    /// start date once registration opens; a start date must not lie in the past. A tournament
    /// created open for registration in a chat is announced there.
    /// </summary>
    public async Task<(TournamentModel? value, TournamentServiceError? error)> CreateTournamentAsync(
        TournamentModel model, IReadOnlyList<CoOrganizerInput>? coOrganizers = null, CancellationToken ct = default)
    {
        // A name is always required. A start date is required only when the tournament is created
        // straight into Registration, so a draft may have none.
        if (string.IsNullOrWhiteSpace(model.Name)
            || (model.Status == Types.TournamentStatus.Registration && model.StartDate == null))
        {
            return (null, TournamentServiceError.RequiredFieldsMissing);
        }
        // One time reading serves the past-date check and both stamps, so CreatedAt and UpdatedAt
        // are equal.
        var now = _timeProvider.GetUtcNow().UtcDateTime;
        // The comparison is strict, so a start date exactly equal to now passes.
        if (model.StartDate != null && model.StartDate < now)
        {
            return (null, TournamentServiceError.StartDateInPast);
        }

        IReadOnlyList<CoOrganizerInput>? roster = null;
        // The roster is validated before the tournament is created, so a bad roster leaves nothing
        // stored.
        if (coOrganizers != null)
        {
            var (normalized, error) = await ValidateCoOrganizerRosterAsync(model.OrganizerId, coOrganizers, ct);
            if (error != null)
            {
                return (null, error);
            }
            roster = normalized;
        }

        model.CreatedAt = now;
        model.UpdatedAt = now;
        var created = await _tournamentProvider.CreateTournamentAsync(model, ct);
        // A null or empty roster skips this step. Otherwise the new tournament is reloaded so the
        // apply step diffs against its stored co-organizer list.
        if (roster is { Count: > 0 })
        {
            var loaded = await _tournamentProvider.GetTournamentAsync(created.Id, cancellationToken: ct) ?? created;
            await ApplyCoOrganizerRosterAsync(loaded, roster, ct);
        }

        // Only a tournament opened for registration inside a chat is announced. Drafts and
        // tournaments without a chat are not.
        if (created.Status == Types.TournamentStatus.Registration && created.ChatId != null)
        {
            await AnnounceRegistrationOpenAsync(created.Id, ct);
        }

        // Reloaded with participants. If the reload finds nothing, the created model is returned
        // instead.
        var fresh = await _tournamentProvider.GetTournamentAsync(created.Id, includeParticipants: true, cancellationToken: ct);
        return (fresh ?? created, null);
    }

    /// <summary>
    /// Registers a player (confirmed at once) while registration is open, checking the rating
    /// limits of the tournament and its participant cap.
    /// </summary>
    public async Task<(TournamentParticipantModel? participant, TournamentModel? tournament, TournamentServiceError? error)>
        RegisterAsync(int tournamentId, int playerId, Types.HandType handType, CancellationToken ct = default)
    {
        // Participants are loaded because both the duplicate check and the capacity check read
        // them.
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, includeParticipants: true, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, null, TournamentServiceError.TournamentNotFound);
        }
        var now = _timeProvider.GetUtcNow().UtcDateTime;
        // Registration is closed when the status is not Registration or the deadline lies before
        // now. A deadline equal to now still admits the player.
        if (tournament.Status != Types.TournamentStatus.Registration
            || (tournament.RegistrationDeadline != null && tournament.RegistrationDeadline < now))
        {
            return (null, tournament, TournamentServiceError.RegistrationClosed);
        }

        // A soft removal keeps the row, so a removed player is matched here and gets
        // RemovedByOrganizer. A self-cancelled registration was hard-deleted and no longer blocks.
        var existing = tournament.Participants.FirstOrDefault(p => p.PlayerId == playerId);
        if (existing != null)
        {
            return (null, tournament, existing.RemovedAt == null
                ? TournamentServiceError.AlreadyRegistered
                : TournamentServiceError.RemovedByOrganizer);
        }

        // The rating comes from the player's hand of the requested type, and a missing hand counts
        // as 0. For example, MinRating 1200 with no record for that hand rejects the player.
        // OnlyRated requires the hand to exist and be rated.
        var player = await _playerRepository.GetPlayerAsync(playerId, includeHands: true, cancellationToken: ct);
        var hand = player?.Hands.FirstOrDefault(h => h.HandType == handType);
        var rating = hand?.Rating ?? 0;
        if (player == null
            || (tournament.OnlyRated && hand?.IsRated != true)
            || (tournament.MinRating != null && rating < tournament.MinRating)
            || (tournament.MaxRating != null && rating > tournament.MaxRating))
        {
            return (null, tournament, TournamentServiceError.ParticipantRatingNotEligible);
        }

        // Capacity is checked after eligibility, so an ineligible player trying a full tournament
        // sees the rating error.
        if (IsFull(tournament))
        {
            return (null, tournament, TournamentServiceError.TournamentFull);
        }

        // Self-registration is confirmed at once. The notification starts detached, while the
        // announcement refresh is awaited before the broadcast.
        var participant = await _tournamentProvider.AddParticipantAsync(tournamentId, playerId, handType, confirmed: true, ct);
        FireTournamentRegistrationNotifications(tournamentId, participant!.Id, playerId, TournamentNotificationKind.Registered);
        await RefreshAnnouncementAsync(tournamentId, ct);
        NotifyDataChanged(tournamentId, TournamentChange.Participants);

        // The returned tournament is reloaded so it includes the new participant.
        var fresh = await _tournamentProvider.GetTournamentAsync(tournamentId, includeParticipants: true, cancellationToken: ct);
        return (participant, fresh, null);
    }

    /// <summary>
    /// Withdraws the player's own registration before the tournament starts; the row is deleted,
    /// so the player may register again.
    /// </summary>
    public async Task<TournamentServiceError?> CancelRegistrationAsync(int tournamentId, int playerId, CancellationToken ct = default)
    {
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return TournamentServiceError.TournamentNotFound;
        }
        // Withdrawal is allowed only in Draft or Registration.
        if (!IsBeforeStart(tournament.Status))
        {
            return TournamentServiceError.CannotCancelAfterStart;
        }

        var participant = await _tournamentProvider.GetParticipantAsync(tournamentId, playerId, ct);
        // A soft-removed participant counts as not registered.
        if (participant == null || participant.RemovedAt != null)
        {
            return TournamentServiceError.NotRegistered;
        }

        // The hard delete removes the row, which is why RegisterAsync later finds no existing
        // entry for this player.
        await _tournamentProvider.RemoveParticipantAsync(participant.Id, hardDelete: true, ct);
        await RefreshAnnouncementAsync(tournamentId, ct);
        NotifyDataChanged(tournamentId, TournamentChange.Participants);
        return null;
    }

    /// <summary>
    /// Invites a player (organizer side): the participant stays unconfirmed until the player
    /// confirms the invitation.
    /// </summary>
    public async Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> AddParticipantAsync(
        int tournamentId, int playerId, Types.HandType handType, int requesterId, bool isOrganizer,
        CancellationToken ct = default)
    {
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, includeParticipants: true, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }
        // isAdmin is fixed to false, so apart from the caller's isOrganizer flag only the
        // tournament's own organizer passes.
        if (!isOrganizer && !CanManageRoster(tournament, requesterId, isAdmin: false))
        {
            return (null, TournamentServiceError.Forbidden);
        }
        if (!IsBeforeStart(tournament.Status))
        {
            return (null, TournamentServiceError.CannotEditActiveOrFinished);
        }
        // Only active rows count as duplicates, so a soft-removed player can be invited again. No
        // rating limits apply on this path.
        if (tournament.Participants.Any(p => p.PlayerId == playerId && p.RemovedAt == null))
        {
            return (null, TournamentServiceError.AlreadyRegistered);
        }
        if (IsFull(tournament))
        {
            return (null, TournamentServiceError.TournamentFull);
        }

        // The participant is stored unconfirmed, and StartTournamentAsync refuses to start while
        // any active participant is unconfirmed.
        var participant = await _tournamentProvider.AddParticipantAsync(tournamentId, playerId, handType, confirmed: false, ct);
        FireTournamentRegistrationNotifications(tournamentId, participant!.Id, playerId, TournamentNotificationKind.Invited);
        await RefreshAnnouncementAsync(tournamentId, ct);
        NotifyDataChanged(tournamentId, TournamentChange.Participants);
        return (participant, null);
    }

    /// <summary>
    /// Adds a guest (a player without an account) under a name not yet used by another guest of
    /// the tournament; guests are confirmed at once.
    /// </summary>
    public async Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> AddGuestParticipantAsync(
        int tournamentId, string name, Types.HandType handType, int? seedRating,
        int requesterId, bool isAdmin, CancellationToken ct = default)
    {
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, includeParticipants: true, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }
        if (!CanManageRoster(tournament, requesterId, isAdmin))
        {
            return (null, TournamentServiceError.Forbidden);
        }
        if (!IsBeforeStart(tournament.Status))
        {
            return (null, TournamentServiceError.CannotEditActiveOrFinished);
        }
        // The name is tested for emptiness before trimming. The trimmed form is what gets compared
        // and stored.
        if (string.IsNullOrWhiteSpace(name))
        {
            return (null, TournamentServiceError.RequiredFieldsMissing);
        }
        if (IsSeedRatingOutOfRange(seedRating))
        {
            return (null, TournamentServiceError.SeedRatingOutOfRange);
        }
        var trimmed = name.Trim();
        // The duplicate test is case-insensitive and covers active guest participants only. For
        // example, "Alex" clashes with an active guest "ALEX" but not with a registered non-guest
        // player named Alex.
        if (tournament.Participants.Any(p => p.RemovedAt == null && p.Player is { IsTournamentGuest: true } guest
                && string.Equals(guest.Name, trimmed, StringComparison.OrdinalIgnoreCase)))
        {
            return (null, TournamentServiceError.DuplicateGuestName);
        }
        if (IsFull(tournament))
        {
            return (null, TournamentServiceError.TournamentFull);
        }

        // The guest player is created first and then enrolled as a confirmed participant.
        var player = await _dbService.CreateGuestPlayerAsync(trimmed, ct);
        var participant = await _tournamentProvider.AddParticipantAsync(tournamentId, player.Id, handType, confirmed: true, ct);
        // The seed rating is a second write, and the participant returned is the one from that
        // update.
        if (seedRating != null)
        {
            participant = await _tournamentProvider.UpdateParticipantSeedRatingAsync(participant!.Id, seedRating, ct);
        }
        await RefreshAnnouncementAsync(tournamentId, ct);
        NotifyDataChanged(tournamentId, TournamentChange.Participants);
        return (participant, null);
    }

    /// <summary>Removes a participant before the start (soft: the player cannot register again).</summary>
    public async Task<TournamentServiceError?> RemoveParticipantAsync(int tournamentId, int participantId, int requesterId,
        bool isOrganizer, CancellationToken ct = default)
    {
        // LoadParticipantAsync already rejects a participant of another tournament or one already
        // removed.
        var (tournament, participant, error) = await LoadParticipantAsync(tournamentId, participantId, ct);
        if (error != null)
        {
            return error;
        }
        if (!isOrganizer && !CanManageRoster(tournament!, requesterId, isAdmin: false))
        {
            return TournamentServiceError.Forbidden;
        }
        if (!IsBeforeStart(tournament!.Status))
        {
            return TournamentServiceError.CannotEditActiveOrFinished;
        }

        // The soft removal keeps the row with RemovedAt set, so RegisterAsync answers
        // RemovedByOrganizer if the player tries again.
        await _tournamentProvider.RemoveParticipantAsync(participant!.Id, hardDelete: false, ct);
        await RefreshAnnouncementAsync(tournamentId, ct);
        NotifyDataChanged(tournamentId, TournamentChange.Participants);
        return null;
    }

    /// <summary>
    /// Confirms an invitation: by the invited player, or by the organizer on their behalf. The
    /// returned participant carries its tournament.
    /// </summary>
    public async Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> ConfirmParticipationAsync(
        int tournamentId, int participantId, int requesterId, bool isOrganizer, CancellationToken ct = default)
    {
        var (tournament, participant, error) = await LoadParticipantAsync(tournamentId, participantId, ct);
        if (error != null)
        {
            return (null, error);
        }
        // The invited player may confirm their own entry. Anyone else needs the isOrganizer flag
        // or organizer rights on this tournament.
        if (participant!.PlayerId != requesterId && !isOrganizer && !CanManageRoster(tournament!, requesterId, isAdmin: false))
        {
            return (null, TournamentServiceError.Forbidden);
        }
        // AlreadyConfirmed is tested before status, so confirming twice after the start still
        // reports AlreadyConfirmed.
        if (participant.Confirmed)
        {
            return (null, TournamentServiceError.AlreadyConfirmed);
        }
        // A status failure here is reported as RegistrationClosed.
        if (!IsBeforeStart(tournament!.Status))
        {
            return (null, TournamentServiceError.RegistrationClosed);
        }

        var confirmed = await _tournamentProvider.ConfirmParticipationAsync(participantId, ct);
        await RefreshAnnouncementAsync(tournamentId, ct);
        NotifyDataChanged(tournamentId, TournamentChange.Participants);
        return (confirmed, null);
    }

    /// <summary>
    /// Changes which hand the participant plays with. Only the organizer or an admin may do this,
    /// and only before the start.
    /// </summary>
    public async Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> SetParticipantHandAsync(
        int tournamentId, int participantId, Types.HandType handType, int requesterId, bool isAdmin,
        CancellationToken ct = default)
    {
        var (tournament, participant, error) = await LoadParticipantForRosterEditAsync(tournamentId, participantId, requesterId, isAdmin, beforeStartOnly: true, ct);
        if (error != null)
        {
            return (null, error);
        }
        var updated = await _tournamentProvider.UpdateParticipantHandTypeAsync(participant!.Id, handType, ct);
        NotifyDataChanged(tournamentId, TournamentChange.Participants);
        return (updated, null);
    }

    /// <summary>Sets or clears (null) the rating the participant is seeded by.</summary>
    public async Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> SetParticipantSeedRatingAsync(
        int tournamentId, int participantId, int? seedRating, int requesterId, bool isAdmin,
        CancellationToken ct = default)
    {
        // The range is checked before any load, so an out-of-range value fails without repository
        // calls.
        if (IsSeedRatingOutOfRange(seedRating))
        {
            return (null, TournamentServiceError.SeedRatingOutOfRange);
        }
        var (tournament, participant, error) = await LoadParticipantForRosterEditAsync(tournamentId, participantId, requesterId, isAdmin, beforeStartOnly: true, ct);
        if (error != null)
        {
            return (null, error);
        }
        var updated = await _tournamentProvider.UpdateParticipantSeedRatingAsync(participant!.Id, seedRating, ct);
        NotifyDataChanged(tournamentId, TournamentChange.Participants);
        return (updated, null);
    }

    /// <summary>Marks the entry fee paid or unpaid; allowed at any stage.</summary>
    public async Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> SetParticipantPaidAsync(
        int tournamentId, int participantId, bool paid, int requesterId, bool isAdmin,
        CancellationToken ct = default)
    {
        // With beforeStartOnly false, payment can still be recorded once the tournament is Active,
        // Finished or Cancelled.
        var (tournament, participant, error) = await LoadParticipantForRosterEditAsync(tournamentId, participantId, requesterId, isAdmin, beforeStartOnly: false, ct);
        if (error != null)
        {
            return (null, error);
        }
        var updated = await _tournamentProvider.SetParticipantPaidAsync(participant!.Id, paid, ct);
        NotifyDataChanged(tournamentId, TournamentChange.Participants);
        return (updated, null);
    }

    private async Task<(TournamentModel? tournament, TournamentParticipantModel? participant, TournamentServiceError? error)>
        LoadParticipantAsync(int tournamentId, int participantId, CancellationToken ct)
    {
        // Tournament and participant are read separately. The participant must belong to this
        // tournament and still be active; otherwise ParticipantNotFound is returned alongside the
        // tournament.
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, null, TournamentServiceError.TournamentNotFound);
        }
        var participant = await _tournamentProvider.GetParticipantByIdAsync(participantId, ct);
        if (participant == null || participant.TournamentId != tournamentId || participant.RemovedAt != null)
        {
            return (tournament, null, TournamentServiceError.ParticipantNotFound);
        }
        return (tournament, participant, null);
    }

    private async Task<(TournamentModel? tournament, TournamentParticipantModel? participant, TournamentServiceError? error)>
        LoadParticipantForRosterEditAsync(int tournamentId, int participantId, int requesterId, bool isAdmin, bool beforeStartOnly, CancellationToken ct)
    {
        // Adds the roster permission and, when asked, the before-start rule on top of
        // LoadParticipantAsync. On any error the participant slot is null.
        var (tournament, participant, error) = await LoadParticipantAsync(tournamentId, participantId, ct);
        if (error != null)
        {
            return (tournament, null, error);
        }
        if (!CanManageRoster(tournament!, requesterId, isAdmin))
        {
            return (tournament, null, TournamentServiceError.Forbidden);
        }
        if (beforeStartOnly && !IsBeforeStart(tournament!.Status))
        {
            return (tournament, null, TournamentServiceError.CannotEditActiveOrFinished);
        }
        return (tournament, participant, null);
    }

    // ─────────────────────────────────────────────────────────
    //  Settings and lifecycle
    // ─────────────────────────────────────────────────────────

    /// <summary>
    /// Applies the non-null fields of the update before the start. Moving the start, the place or
    /// the sets while registration is open resets the players' confirmations; the names of those
    /// reset players that no notification reaches are returned as <c>offline</c>. Opening
    /// registration from a draft announces the tournament.
    /// </summary>
    public async Task<(TournamentModel? tournament, TournamentServiceError? error, IReadOnlyList<string> offline)>
        UpdateTournamentAsync(int tournamentId, int requesterId, bool isOrganizer, bool isAdmin,
        TournamentUpdate update, CancellationToken ct = default)
    {
        // One shared empty list serves every error return. Offline names are produced only on
        // success.
        IReadOnlyList<string> none = [];
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, includeParticipants: true, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound, none);
        }
        // Co-organizers pass this general check, unlike the stricter roster check applied to
        // CoOrganizers below.
        if (!isOrganizer && !CanManage(tournament, requesterId, isAdmin))
        {
            return (null, TournamentServiceError.Forbidden, none);
        }
        if (!IsBeforeStart(tournament.Status))
        {
            return (null, TournamentServiceError.CannotEditActiveOrFinished, none);
        }
        // The past-date rule applies only when SameInstantToSecond reports the date as different
        // from the stored one. Resending the stored start unchanged is therefore accepted even if
        // it has passed.
        if (update.StartDate != null && !SameInstantToSecond(update.StartDate, tournament.StartDate)
            && update.StartDate < _timeProvider.GetUtcNow().UtcDateTime)
        {
            return (null, TournamentServiceError.StartDateInPast, none);
        }
        // A null name keeps the current one. An empty or whitespace-only name is refused.
        if (update.Name != null && string.IsNullOrWhiteSpace(update.Name))
        {
            return (null, TournamentServiceError.RequiredFieldsMissing, none);
        }
        // Confirmed, active participants other than the organizer. They drive both the
        // draft-revert block and the confirmation reset.
        var confirmedOthers = tournament.Participants
            .Where(p => p.RemovedAt == null && p.Confirmed && p.PlayerId != tournament.OrganizerId)
            .ToList();
        // Going back to Draft from Registration is refused once any other player has confirmed.
        if (update.Status == Types.TournamentStatus.Draft && tournament.Status == Types.TournamentStatus.Registration
            && confirmedOthers.Count > 0)
        {
            return (null, TournamentServiceError.CannotRevertToDraftWithConfirmedParticipants, none);
        }

        IReadOnlyList<CoOrganizerInput>? roster = null;
        if (update.CoOrganizers != null)
        {
            // Here isOrganizer is folded into isAdmin, so that flag lets the caller replace the
            // roster, while a co-organizer without it gets Forbidden.
            if (!CanManageRoster(tournament, requesterId, isAdmin || isOrganizer))
            {
                return (null, TournamentServiceError.Forbidden, none);
            }
            var (normalized, rosterError) = await ValidateCoOrganizerRosterAsync(tournament.OrganizerId, update.CoOrganizers, ct);
            if (rosterError != null)
            {
                return (null, rosterError, none);
            }
            roster = normalized;
        }

        var wasStatus = tournament.Status;
        // A change is material when the start differs per SameInstantToSecond, or when a new
        // address, venue or sets count is given. Resending the same place text is not material.
        var material = (update.StartDate != null && !SameInstantToSecond(update.StartDate, tournament.StartDate))
            || (update.PlaceAddress != null && update.PlaceAddress != tournament.Place)
            || (update.VenueId != null && update.VenueId != tournament.VenueId)
            || (update.SetsInMatch != null && update.SetsInMatch != tournament.SetsInMatch);

        // Null fields keep the stored value, so this call cannot set a field to null. The name is
        // trimmed.
        tournament.Name = update.Name?.Trim() ?? tournament.Name;
        tournament.Description = update.Description ?? tournament.Description;
        tournament.Status = update.Status ?? tournament.Status;
        tournament.SetsInMatch = update.SetsInMatch ?? tournament.SetsInMatch;
        tournament.StartDate = update.StartDate ?? tournament.StartDate;
        tournament.StartDateUtcOffsetMinutes = update.StartDateUtcOffsetMinutes ?? tournament.StartDateUtcOffsetMinutes;
        tournament.RegistrationDeadline = update.RegistrationDeadline ?? tournament.RegistrationDeadline;
        tournament.Place = update.PlaceAddress ?? tournament.Place;
        tournament.VenueId = update.VenueId ?? tournament.VenueId;
        tournament.MinRating = update.MinRating ?? tournament.MinRating;
        tournament.MaxRating = update.MaxRating ?? tournament.MaxRating;
        tournament.OnlyRated = update.OnlyRated ?? tournament.OnlyRated;
        tournament.OnlyChatMembers = update.OnlyChatMembers ?? tournament.OnlyChatMembers;
        tournament.MinParticipants = update.MinParticipants ?? tournament.MinParticipants;
        tournament.MaxParticipants = update.MaxParticipants ?? tournament.MaxParticipants;
        tournament.EntryFeeNote = update.EntryFeeNote ?? tournament.EntryFeeNote;
        tournament.ResultInputMode = update.ResultInputMode ?? tournament.ResultInputMode;
        tournament.WalkoverScore = update.WalkoverScore ?? tournament.WalkoverScore;
        // The plan is replaced whole when one is given.
        if (update.Plan != null)
        {
            tournament.Plan = update.Plan;
        }
        // Checked after merging, so Registration needs a start date either in the update or
        // already stored. A failure here writes nothing.
        if (tournament.Status == Types.TournamentStatus.Registration && tournament.StartDate == null)
        {
            return (null, TournamentServiceError.RequiredFieldsMissing, none);
        }
        tournament.UpdatedAt = _timeProvider.GetUtcNow().UtcDateTime;

        // A reset happens only when registration was open before this update, the change is
        // material and at least one other player had confirmed.
        var reset = material && wasStatus == Types.TournamentStatus.Registration && confirmedOthers.Count > 0;
        // The tournament fields and, when reset is true, the confirmation reset go through one
        // repository call.
        await _tournamentProvider.UpdateTournamentWithConfirmationResetAsync(tournament, reset, ct);

        var offline = new List<string>();
        if (reset)
        {
            // Each reset player is pushed. Those without a Telegram user id, with private messages
            // disallowed, or with an external or guest account are also added to offline.
            foreach (var participant in confirmedOthers)
            {
                FireAndForget(
                    _notificationService.SendParticipationResetNotificationAsync(participant.PlayerId, tournamentId, tournament.Name, CancellationToken.None),
                    "send participation-reset notification to player {PlayerId} for tournament {TournamentId}",
                    participant.PlayerId, tournamentId);
                if (participant.Player is { } player && (player.TelegramUserId == null || !player.IsPMAllowed || player.IsExternalOrGuest))
                {
                    offline.Add(player.ToString(true));
                }
            }
        }

        // The roster is applied after the main write, on a fresh reload, so the diff compares
        // against stored co-organizers.
        if (roster != null)
        {
            var withCoOrganizers = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct) ?? tournament;
            await ApplyCoOrganizerRosterAsync(withCoOrganizers, roster, ct);
        }

        // A Draft-to-Registration move goes through AnnounceRegistrationOpenAsync. Any other
        // update only calls RefreshAnnouncementAsync.
        if (wasStatus == Types.TournamentStatus.Draft && tournament.Status == Types.TournamentStatus.Registration)
        {
            await AnnounceRegistrationOpenAsync(tournamentId, ct);
        }
        else
        {
            await RefreshAnnouncementAsync(tournamentId, ct);
        }
        NotifyDataChanged(tournamentId, TournamentChange.Settings);

        var fresh = await _tournamentProvider.GetTournamentAsync(tournamentId, includeParticipants: true, cancellationToken: ct);
        return (fresh, null, offline);
    }

    /// <summary>
    /// Starts the tournament: every active participant must be confirmed and there must be at
    /// least two. The schema played is the given one, else the stored schema or plan, else the
    /// default of the type; the schedule is generated on it and the freed tables are called.
    /// </summary>
    public async Task<(TournamentModel? tournament, TournamentServiceError? error, int matchesCount, int groupCount)>
        StartTournamentAsync(int tournamentId, int requesterId, byte tablesCount,
        Types.TournamentType tournamentType, TournamentSchema? schema, CancellationToken ct = default)
    {
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, includeParticipants: true, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound, 0, 0);
        }
        // isAdmin is fixed to false, so only the organizer or a co-organizer can start the
        // tournament.
        if (!CanManage(tournament, requesterId, isAdmin: false))
        {
            return (null, TournamentServiceError.Forbidden, 0, 0);
        }
        if (!IsBeforeStart(tournament.Status))
        {
            return (null, TournamentServiceError.InvalidStatus, 0, 0);
        }
        var active = tournament.Participants.Where(p => p.RemovedAt == null).ToList();
        // Any unconfirmed active participant blocks the start. This is checked before the minimum
        // of two.
        if (active.Any(p => !p.Confirmed))
        {
            return (null, TournamentServiceError.UnconfirmedParticipants, 0, 0);
        }
        if (active.Count < 2)
        {
            return (null, TournamentServiceError.NotEnoughParticipants, 0, 0);
        }

        // Schema precedence: the argument, then the stored schema, then the stored plan, then the
        // default for the type and sets count.
        var chosen = schema ?? tournament.Schema ?? tournament.Plan
            ?? SchemaCalculator.DefaultSchemaFor(tournamentType, tournament.SetsInMatch);
        var sets = tournament.SetsInMatch;
        // A missing type is filled from tournamentType and each zero set count from SetsInMatch.
        // For example, SetsInMatch 3 with Sets 0 and SetsBracket 5 gives Sets 3 and SetsBracket 5.
        chosen = chosen with
        {
            Type = chosen.Type ?? TournamentFormatCatalog.FromTournamentType(tournamentType),
            Sets = chosen.Sets == 0 ? sets : chosen.Sets,
            SetsGroups = chosen.SetsGroups == 0 ? sets : chosen.SetsGroups,
            SetsBracket = chosen.SetsBracket == 0 ? sets : chosen.SetsBracket,
        };
        // Validated against the real active count. A rejected schema is reported as InvalidStatus.
        var validation = TournamentSchemaValidator.Validate(chosen, active.Count, requireType: true, isPlan: false);
        if (!validation.IsValid || validation.Schema == null)
        {
            return (null, TournamentServiceError.InvalidStatus, 0, 0);
        }

        // The schedule is generated from the validated schema. The tournament is then reloaded,
        // marked Active and saved.
        var matches = await _tournamentProvider.GenerateScheduleAsync(tournamentId, tablesCount, tournamentType, validation.Schema, ct);
        var started = await _tournamentProvider.GetTournamentAsync(tournamentId, includeParticipants: true, cancellationToken: ct) ?? tournament;
        started.Status = Types.TournamentStatus.Active;
        started.UpdatedAt = _timeProvider.GetUtcNow().UtcDateTime;
        started = await _tournamentProvider.UpdateTournamentAsync(started, ct) ?? started;

        // Tries to call a match for each table from 1 to tablesCount; a count of 0 calls nothing.
        // The table != 0 test ends the loop when the byte wraps: with 255 tables, table++ turns
        // 255 into 0, and 0 <= 255 would loop forever.
        for (byte table = 1; table <= tablesCount && table != 0; table++)
        {
            await TryCallNextMatchAsync(started, table, ct);
        }
        await EditAnnouncementForStartAsync(started, ct);
        NotifyDataChanged(tournamentId, TournamentChange.Started);

        // Counts the distinct groups encoded in the group-round numbers of the generated matches.
        // It is 0 when there are no group rounds.
        var groupCount = matches
            .Where(m => GroupRoundCoding.IsGroupRound(m.Round))
            .Select(m => GroupRoundCoding.GroupOf(m.Round!.Value))
            .Distinct()
            .Count();
        var fresh = await _tournamentProvider.GetTournamentAsync(tournamentId, includeParticipants: true, cancellationToken: ct) ?? started;
        return (fresh, null, matches.Count, groupCount);
    }

    /// <summary>
    /// Cancels a tournament that has not finished: its open matches are cancelled, the
    /// announcement is marked and the participants are told. With <paramref name="registerCompleted"/>
    /// the games of the matches already played are rated first.
    /// </summary>
    public async Task<TournamentServiceError?> CancelTournamentAsync(int tournamentId, int requesterId,
        bool registerCompleted = false, CancellationToken ct = default)
    {
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, includeParticipants: true, cancellationToken: ct);
        if (tournament == null)
        {
            return TournamentServiceError.TournamentNotFound;
        }
        // No admin bypass here: only the organizer or a co-organizer may cancel.
        if (!CanManage(tournament, requesterId, isAdmin: false))
        {
            return TournamentServiceError.Forbidden;
        }
        if (tournament.Status is Types.TournamentStatus.Finished or Types.TournamentStatus.Cancelled)
        {
            return TournamentServiceError.AlreadyFinishedOrCancelled;
        }

        // Played games are rated before open matches are cancelled and before the status changes.
        if (registerCompleted)
        {
            await RegisterTournamentGamesAsync(tournament, ct);
        }
        var matches = await _tournamentProvider.GetMatchesAsync(tournamentId, ct);
        // Open means any status other than Completed, Walkover or Cancelled, including scheduled
        // matches with empty sides.
        var open = matches
            .Where(m => m.Status is not (Types.TournamentMatchStatus.Completed or Types.TournamentMatchStatus.Walkover or Types.TournamentMatchStatus.Cancelled))
            .Select(m => m.Id)
            .ToList();
        if (open.Count > 0)
        {
            await _tournamentProvider.CancelMatchesAsync(tournamentId, open, ct);
        }

        tournament.Status = Types.TournamentStatus.Cancelled;
        tournament.UpdatedAt = _timeProvider.GetUtcNow().UtcDateTime;
        await _tournamentProvider.UpdateTournamentAsync(tournament, ct);
        // The announcement is edited only after the Cancelled status is saved.
        await EditAnnouncementForCancellationAsync(tournament, ct);

        // Only active participants are notified; soft-removed ones are skipped.
        foreach (var participant in tournament.Participants.Where(p => p.RemovedAt == null))
        {
            FireAndForget(
                _notificationService.SendTournamentCancelledNotificationAsync(participant.PlayerId, tournamentId, tournament.Name, CancellationToken.None),
                "send cancellation notification to player {PlayerId} for tournament {TournamentId}",
                participant.PlayerId, tournamentId);
        }
        NotifyDataChanged(tournamentId, TournamentChange.Cancelled);
        return null;
    }

    /// <summary>
    /// Finishes an active tournament once no match is open, then runs the completion fan-out
    /// (rated games, report, summaries, final places and rating deltas) in the background. The
    /// groups whose played matches have no rated game yet are returned.
    /// </summary>
    public async Task<(TournamentModel? tournament, TournamentServiceError? error, IReadOnlyList<int> unratedGroups)>
        FinishTournamentAsync(int tournamentId, int requesterId, bool isAdmin, CancellationToken ct = default)
    {
        IReadOnlyList<int> none = [];
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, includeParticipants: true, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound, none);
        }
        if (!CanFinish(tournament, requesterId, isAdmin))
        {
            return (null, TournamentServiceError.FinishNotAllowed, none);
        }
        // Finished or Cancelled is tested before the Active check, so those states get their own
        // error. Draft and Registration get TournamentNotActive.
        if (tournament.Status is Types.TournamentStatus.Finished or Types.TournamentStatus.Cancelled)
        {
            return (null, TournamentServiceError.AlreadyFinishedOrCancelled, none);
        }
        if (tournament.Status != Types.TournamentStatus.Active)
        {
            return (null, TournamentServiceError.TournamentNotActive, none);
        }

        var matches = await _tournamentProvider.GetMatchesAsync(tournamentId, ct);
        // Only matches with both sides filled can block finishing. A match still waiting for a
        // participant, such as an unfilled bracket slot, does not.
        if (matches.Any(m => m.Participant1Id != null && m.Participant2Id != null
                && m.Status is not (Types.TournamentMatchStatus.Completed or Types.TournamentMatchStatus.Walkover or Types.TournamentMatchStatus.Cancelled)))
        {
            return (null, TournamentServiceError.OpenMatches, none);
        }

        // One-day tournaments never report unrated groups. Otherwise a group is listed when a
        // completed, non-walkover match in it has no game, and the list is sorted ascending.
        IReadOnlyList<int> unratedGroups = tournament.IsOneDayFormat
            ? none
            : matches
                .Where(m => m.Status == Types.TournamentMatchStatus.Completed && !m.IsWalkover && m.GameId == null
                    && GroupRoundCoding.IsGroupRound(m.Round))
                .Select(m => GroupRoundCoding.GroupOf(m.Round!.Value))
                .Distinct()
                .OrderBy(g => g)
                .ToList();

        // A null result from the repository is reported as not found.
        var finished = await _tournamentProvider.FinishTournamentAsync(tournamentId, ct);
        if (finished == null)
        {
            return (null, TournamentServiceError.TournamentNotFound, none);
        }

        var standings = await _tournamentProvider.CalculateStandingsAsync(tournamentId, ct);
        // Keeps only overall rows, those with no group number, one per player with the best place.
        // For example, rows with places 3 and 5 for one player keep place 3.
        var standingsByPlayer = standings
            .Where(s => s.GroupNumber == null)
            .GroupBy(s => s.PlayerId)
            .ToDictionary(g => g.Key, g => g.OrderBy(s => s.Place).First());
        // The fan-out runs detached with no cancellation, so it outlives the request. Its failure
        // is logged, never returned.
        _ = Task.Run(async () =>
        {
            try
            {
                await RunCompletionFanOutAsync(finished, standingsByPlayer);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Completion fan-out failed for tournament {TournamentId}", tournamentId);
            }
        }, CancellationToken.None);

        return (finished, null, unratedGroups);
    }

    // ─────────────────────────────────────────────────────────
    //  Tables
    // ─────────────────────────────────────────────────────────

    private async Task<(TournamentModel? tournament, TournamentMatchModel? match, TournamentServiceError? error)>
        LoadActiveMatchAsync(int tournamentId, int matchId, int requesterId, CancellationToken ct)
    {
        // Shared by the table operations. It checks organizer or co-organizer rights, then an
        // active tournament, then a match belonging to it, in that order.
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, null, TournamentServiceError.TournamentNotFound);
        }
        if (!CanManage(tournament, requesterId, isAdmin: false))
        {
            return (tournament, null, TournamentServiceError.Forbidden);
        }
        if (tournament.Status != Types.TournamentStatus.Active)
        {
            return (tournament, null, TournamentServiceError.TournamentNotActive);
        }
        var match = await _tournamentProvider.GetMatchAsync(matchId, ct);
        if (match == null || match.TournamentId != tournamentId)
        {
            return (tournament, null, TournamentServiceError.MatchNotFound);
        }
        return (tournament, match, null);
    }

    /// <summary>Moves a match that is on a table to another free table.</summary>
    public async Task<(TournamentMatchModel? match, TournamentServiceError? error)> MoveMatchAsync(
        int tournamentId, int matchId, int requesterId, byte tableNumber, CancellationToken ct = default)
    {
        var (tournament, match, error) = await LoadActiveMatchAsync(tournamentId, matchId, requesterId, ct);
        if (error != null)
        {
            return (null, error);
        }
        // Only a live match that holds a table can be moved.
        if (match!.TableNumber == null || !IsLiveOnTable(match.Status))
        {
            return (null, TournamentServiceError.MatchNotOnTable);
        }
        if (!IsTableWithinCapacity(tournament!, tableNumber))
        {
            return (null, TournamentServiceError.TableNumberOutOfRange);
        }
        // The match itself is excluded, so moving it to the table it already holds passes the
        // occupancy check.
        var others = (await _tournamentProvider.GetMatchesAsync(tournamentId, ct)).Where(m => m.Id != matchId);
        if (IsTableOccupied(others, tableNumber))
        {
            return (null, TournamentServiceError.TableOccupied);
        }

        // Only the table number changes; status and timestamps stay as they were.
        match.TableNumber = tableNumber;
        match = await _tournamentProvider.UpdateMatchAsync(match, ct);
        NotifyDataChanged(tournamentId, TournamentChange.MatchCall);
        return (match, null);
    }

    /// <summary>Takes a called match off its table and puts it back in the queue.</summary>
    public async Task<(TournamentMatchModel? match, TournamentServiceError? error)> UnassignMatchAsync(
        int tournamentId, int matchId, int requesterId, CancellationToken ct = default)
    {
        var (_, match, error) = await LoadActiveMatchAsync(tournamentId, matchId, requesterId, ct);
        if (error != null)
        {
            return (null, error);
        }
        // Only Called or Active matches qualify. InProgress matches are refused here, although
        // IsLiveOnTable counts them.
        if (match!.TableNumber == null || match.Status is not (Types.TournamentMatchStatus.Called or Types.TournamentMatchStatus.Active))
        {
            return (null, TournamentServiceError.MatchNotOnTable);
        }

        // Clearing the table, both timestamps and setting Scheduled returns the match to the queue
        // as if it had never been called.
        match.TableNumber = null;
        match.Status = Types.TournamentMatchStatus.Scheduled;
        match.CalledAt = null;
        match.StartedAt = null;
        match = await _tournamentProvider.UpdateMatchAsync(match, ct);
        NotifyDataChanged(tournamentId, TournamentChange.MatchCall);
        return (match, null);
    }

    /// <summary>
    /// Changes the number of tables; a table still holding a live match cannot be dropped. New
    /// tables of an active tournament are called at once.
    /// </summary>
    public async Task<(TournamentModel? tournament, TournamentServiceError? error)> SetTablesCountAsync(
        int tournamentId, int requesterId, bool isOrganizer, byte tablesCount, CancellationToken ct = default)
    {
        var tournament = await _tournamentProvider.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }
        // Either the isOrganizer flag or organizer or co-organizer rights pass.
        if (!isOrganizer && !CanManage(tournament, requesterId, isAdmin: false))
        {
            return (null, TournamentServiceError.Forbidden);
        }
        if (tournament.Status is Types.TournamentStatus.Finished or Types.TournamentStatus.Cancelled)
        {
            return (null, TournamentServiceError.InvalidStatus);
        }
        var matches = await _tournamentProvider.GetMatchesAsync(tournamentId, ct);
        // Zero means no count is set, so it never conflicts. Otherwise a live match on a table
        // above the new count blocks the change: a live match on table 4 refuses a new count of 3.
        if (tablesCount > 0 && matches.Any(m => IsLiveOnTable(m.Status) && m.TableNumber > tablesCount))
        {
            return (null, TournamentServiceError.TablesCountBelowActive);
        }

        // The previous count is read before the write, with null counting as 0.
        var previous = tournament.TablesCount ?? 0;
        var updated = await _tournamentProvider.SetTablesCountAsync(tournamentId, tablesCount, [], ct);
        if (updated == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }
        if (updated.Status == Types.TournamentStatus.Active)
        {
            // Only tables beyond the previous count are called; going from 2 to 4 calls tables 3
            // and 4, and shrinking calls none. The int counter cannot wrap at 255 the way a byte
            // would.
            for (int table = previous + 1; table <= tablesCount; table++)
            {
                await TryCallNextMatchAsync(updated, (byte)table, ct);
            }
        }
        NotifyDataChanged(tournamentId, TournamentChange.Settings);
        return (updated, null);
    }
}
