using Microsoft.Extensions.Logging;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Notifications;
using ALDENO.PushNotifications;
using Types = ALDENO.Types;

namespace ALDENO.Tournaments;

public partial class TournamentService : ITournamentService
{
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
        var tournament = await bgq.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }

        var isTournamentOrganizer = tournament.OrganizerId == requesterId;
        if (!isOrganizer && !isTournamentOrganizer)
        {
            return (null, TournamentServiceError.Forbidden);
        }
        if (tournament.Status != Types.TournamentStatus.Active)
        {
            return (null, TournamentServiceError.TournamentNotActive);
        }
        // SetsToWin must lie in 1..5. Zero is rejected, and so is any value from 6 to 255, which a
        // byte would otherwise allow.
        if (setsToWin < 1 || setsToWin > 5)
        {
            return (null, TournamentServiceError.SetsOutOfRange);
        }
        if (!StageExistsInFormat(tournament, stage))
        {
            return (null, TournamentServiceError.StageNotInFormat);
        }

        // A null result from the update means the row was not found at write time, even though the
        // earlier read found it.
        var updated = await bgq.SetStageSetsAsync(tournamentId, stage, setsToWin, ct);
        if (updated == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }

        NotifyDataChanged(tournamentId, TournamentChange.Settings);

        // The tournament is re-read after the change event. If the re-read finds nothing, the
        // object returned by the update is used instead, so a successful call never returns null.
        var fresh = await bgq.GetTournamentAsync(tournamentId, cancellationToken: ct) ?? updated;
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
        var tournament = await bgq.GetTournamentAsync(tournamentId, cancellationToken: ct);
        if (tournament == null)
        {
            return (null, TournamentServiceError.TournamentNotFound);
        }
        if (!isOrganizer && tournament.OrganizerId != requesterId)
        {
            return (null, TournamentServiceError.Forbidden);
        }
        if (tournament.Status != Types.TournamentStatus.Finished)
        {
            return (null, TournamentServiceError.InvalidStatus);
        }

        // A null, empty or whitespace-only recap is stored as null, which clears it. Any other
        // recap is saved with its surrounding whitespace trimmed.
        var normalized = string.IsNullOrWhiteSpace(recap) ? null : recap.Trim();
        await bgq.SetRecapAsync(tournamentId, normalized, ct);

        NotifyDataChanged(tournamentId, TournamentChange.Settings);

        // This falls back to the pre-update snapshot if the re-read returns null. In that case the
        // returned recap may not reflect the new value.
        var fresh = await bgq.GetTournamentAsync(tournamentId, cancellationToken: ct) ?? tournament;
        return (fresh, null);
    }

    // ─────────────────────────────────────────────────────────
    //  Roster edit rights
    // ─────────────────────────────────────────────────────────

    /// <summary>True if the caller is the organizer, an admin, or a co-organizer.</summary>
    private static bool CanManage(TournamentModel tournament, int requesterId, bool isAdmin)
    {
        // Admin and organizer rights are checked before the co-organizer list is scanned. For
        // those callers, the list is never walked.
        return isAdmin
               || tournament.OrganizerId == requesterId
               || tournament.CoOrganizers.Any(c => c.PlayerId == requesterId);
    }

    /// <summary>True if the caller may edit the tournament roster (organizer or admin).
    /// Co-organizers never edit the roster.</summary>
    private static bool CanManageRoster(TournamentModel tournament, int requesterId, bool isAdmin)
    {
        return isAdmin || tournament.OrganizerId == requesterId;
    }

    /// <summary>True if the caller may finish a tournament: the organizer, an admin,
    /// or a co-organizer holding the <c>can_finish</c> right.</summary>
    private static bool CanFinish(TournamentModel tournament, int requesterId, bool isAdmin)
    {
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
        // Any status not listed here, such as Active or Finished, rejects every co-organizer edit.
        return status is
            Types.TournamentStatus.Creating or
            Types.TournamentStatus.Registration or
            Types.TournamentStatus.ReadyToStart;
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
        var tournament = await bgq.GetTournamentAsync(tournamentId, cancellationToken: ct);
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
        // The organizer cannot be added as their own co-organizer. This check runs before the
        // player lookup, so that case costs no read.
        if (playerId == tournament.OrganizerId)
        {
            return (null, TournamentServiceError.CoOrganizerNotEligible);
        }

        var player = await bgr.GetPlayerAsync(playerId, cancellationToken: ct);
        // Both a missing player and an external or guest account map to the same eligibility
        // error.
        if (player == null || player.IsExternalOrGuest)
        {
            return (null, TournamentServiceError.CoOrganizerNotEligible);
        }

        var existing = tournament.CoOrganizers.FirstOrDefault(c => c.PlayerId == playerId);
        // The limit applies only to new players. An existing co-organizer can still have their
        // right updated when the roster already holds five.
        if (existing == null && tournament.CoOrganizers.Count >= 5)
        {
            return (null, TournamentServiceError.CoOrganizerLimitReached);
        }

        // This is an upsert, so a repeated call with the same right writes again. However, the
        // notification and change event below fire only on a real difference.
        await bgq.AddOrUpdateCoOrganizerAsync(tournamentId, playerId, canFinish, ct);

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

        var updated = await bgq.GetTournamentAsync(
            tournamentId, includeParticipants: true, includePlayers: true, cancellationToken: ct);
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
        var tournament = await bgq.GetTournamentAsync(tournamentId, cancellationToken: ct);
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
        var existing = tournament.CoOrganizers.FirstOrDefault(c => c.PlayerId == playerId);
        if (existing == null)
        {
            return (null, TournamentServiceError.CoOrganizerNotFound);
        }

        // If the requested right equals the stored one, nothing is written and nobody is notified.
        // The refreshed tournament is still returned.
        if (existing.CanFinish != canFinish)
        {
            var updated = await bgq.SetCoOrganizerCanFinishAsync(tournamentId, playerId, canFinish, ct);
            if (updated == null)
            {
                return (null, TournamentServiceError.CoOrganizerNotFound);
            }
            DispatchCoOrganizerNotification(CoOrganizerNotificationKind.RightChanged, playerId, tournamentId, tournament.Name, canFinish);
            NotifyDataChanged(tournamentId, TournamentChange.Settings);
        }

        var refreshed = await bgq.GetTournamentAsync(
            tournamentId, includeParticipants: true, includePlayers: true, cancellationToken: ct);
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
        var tournament = await bgq.GetTournamentAsync(tournamentId, cancellationToken: ct);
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

        // A player who is not a co-organizer is reported as not found. Such a call sends no
        // notification.
        var removed = await bgq.RemoveCoOrganizerAsync(tournamentId, playerId, ct);
        if (!removed)
        {
            return (null, TournamentServiceError.CoOrganizerNotFound);
        }

        // A removal carries no right, so canFinish is passed as false only to fill the parameter.
        DispatchCoOrganizerNotification(CoOrganizerNotificationKind.Removed, playerId, tournamentId, tournament.Name, canFinish: false);
        NotifyDataChanged(tournamentId, TournamentChange.Settings);

        var updated = await bgq.GetTournamentAsync(
            tournamentId, includeParticipants: true, includePlayers: true, cancellationToken: ct);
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
        // byPlayer keeps the last entry for each id, while order keeps the position of the first
        // one. For example, [A(false), B, A(true)] normalizes to [A(true), B].
        var order = new List<int>();
        foreach (var entry in desired)
        {
            if (!byPlayer.ContainsKey(entry.PlayerId))
            {
                order.Add(entry.PlayerId);
            }
            byPlayer[entry.PlayerId] = entry;
        }

        // The limit is checked on distinct ids before any player lookup, so an oversized roster
        // costs no reads. Six entries that name only five distinct players still pass.
        if (byPlayer.Count > 5)
        {
            return (null, TournamentServiceError.CoOrganizerLimitReached);
        }

        // Validation stops at the first ineligible id, in first-occurrence order. As a result, the
        // reported error always concerns the earliest offending entry.
        foreach (var playerId in order)
        {
            if (playerId == organizerId)
            {
                return (null, TournamentServiceError.CoOrganizerNotEligible);
            }

            var player = await bgr.GetPlayerAsync(playerId, cancellationToken: ct);
            if (player == null || player.IsExternalOrGuest)
            {
                return (null, TournamentServiceError.CoOrganizerNotEligible);
            }
        }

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
        // ToDictionary throws if the stored co-organizers hold the same player id twice. Each
        // player must therefore appear at most once in tournament.CoOrganizers.
        var wasCoOrg = tournament.CoOrganizers
            .ToDictionary(c => c.PlayerId, c => c.CanFinish);
        var desiredIds = desired.Select(d => d.PlayerId).ToHashSet();
        var changed = false;

        // Each entry is either a new player, which is added, or an existing player with a flipped
        // right, which is updated. Entries whose right is unchanged cause no write and no
        // notification.
        foreach (var entry in desired)
        {
            if (!wasCoOrg.TryGetValue(entry.PlayerId, out var currentCanFinish))
            {
                await bgq.AddOrUpdateCoOrganizerAsync(tournament.Id, entry.PlayerId, entry.CanFinish, ct);
                DispatchCoOrganizerNotification(CoOrganizerNotificationKind.Assigned, entry.PlayerId, tournament.Id, tournament.Name, entry.CanFinish);
                changed = true;
            }
            else if (currentCanFinish != entry.CanFinish)
            {
                await bgq.SetCoOrganizerCanFinishAsync(tournament.Id, entry.PlayerId, entry.CanFinish, ct);
                DispatchCoOrganizerNotification(CoOrganizerNotificationKind.RightChanged, entry.PlayerId, tournament.Id, tournament.Name, entry.CanFinish);
                changed = true;
            }
        }

        // Removals walk the list as it was loaded, not the persisted state after the adds above.
        // Players in both lists were handled in the first loop and are skipped here.
        foreach (var existing in tournament.CoOrganizers)
        {
            if (!desiredIds.Contains(existing.PlayerId))
            {
                await bgq.RemoveCoOrganizerAsync(tournament.Id, existing.PlayerId, ct);
                DispatchCoOrganizerNotification(CoOrganizerNotificationKind.Removed, existing.PlayerId, tournament.Id, tournament.Name, canFinish: false);
                changed = true;
            }
        }

        // If the desired roster equals the stored one, this returns false and the caller can skip
        // the Settings event. With an empty desired list, every current co-organizer is removed.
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
        // Task.Run uses CancellationToken.None so the send is not cut short when the request ends.
        // The discard means no caller awaits it, so the catch below is the only place its failures
        // surface.
        _ = Task.Run(async () =>
        {
            try
            {
                switch (kind)
                {
                    case CoOrganizerNotificationKind.Assigned:
                        await bgv.SendCoOrganizerAssignedNotificationAsync(
                            playerId, tournamentId, tournamentName, canFinish, CancellationToken.None);
                        break;
                    case CoOrganizerNotificationKind.Removed:
                        await bgv.SendCoOrganizerRemovedNotificationAsync(
                            playerId, tournamentId, tournamentName, CancellationToken.None);
                        break;
                    default:
                        await bgv.SendCoOrganizerRightChangedNotificationAsync(
                            playerId, tournamentId, tournamentName, canFinish, CancellationToken.None);
                        break;
                }
            }
            catch (Exception ex)
            {
                bgp.LogError(ex, "Error sending co-organizer notification (fire-and-forget)");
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
        // The schema type is consulted first. The legacy TournamentType mapping is used only when
        // the schema gives no flags. If both are missing, the result is null and the stage is
        // rejected.
        var flags = TournamentFormatCatalog.GetFlags(tournament.Schema?.Type)
                    ?? (tournament.TournamentType is { } legacy
                        ? TournamentFormatCatalog.GetFlags(TournamentFormatCatalog.FromTournamentType(legacy))
                        : null);
        if (flags is not { } format)
        {
            return false;
        }
        // A groups format still owns a bracket stage, so Bracket is accepted for both groups and
        // bracket formats. Single is valid only when the format has neither groups nor a bracket.
        // Any other stage value, and any tournament without resolvable flags, is rejected.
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
        var max = MaxMatchScore(tournament);
        // The bounds are inclusive. For a one-day tournament the maximum is 5, so a score of 5 is
        // accepted and 5.5 or 6 is rejected. Negative scores are always rejected.
        return score1 < 0 || score2 < 0 || score1 > max || score2 > max;
    }

    // ─────────────────────────────────────────────────────────
    //  Call to table (organizer only)
    // ─────────────────────────────────────────────────────────

    /// <summary>Matches still in progress still occupy their table.</summary>
    private static bool IsLiveOnTable(Types.TournamentMatchStatus status)
        => status is Types.TournamentMatchStatus.PairedToTable
                  or Types.TournamentMatchStatus.CalledByOrganizer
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
        // Missing participant slots (null ids) are dropped, and a set removes the duplicate when
        // both sides hold the same id. With two empty slots there is nobody to collide, so the
        // check returns false right away.
        var sides = new HashSet<int>((new[] { match.Participant1Id, match.Participant2Id })
            .Where(id => id.HasValue)
            .Select(id => id!.Value));
        if (sides.Count == 0)
        {
            return false;
        }
        // A hit on either slot of any live match counts. For example, if the match is A vs B and
        // another live match is C vs B, this returns true.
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
        // The custom name takes priority over the regular name. If the opponent slot or its player
        // is missing, the opponent name is the empty string.
        var opponentForP1 = match.Participant2?.Player?.CustomName
                            ?? match.Participant2?.Player?.Name
                            ?? string.Empty;
        var opponentForP2 = match.Participant1?.Player?.CustomName
                            ?? match.Participant1?.Player?.Name
                            ?? string.Empty;
        // A match without a table number is announced with table 0. No real table can have that
        // number, because the capacity check rejects it.
        var tableNumber = match.TableNumber ?? (byte)0;
        var p2WeakHand = match.Participant2?.HandType == Types.HandType.Weak;
        var p1WeakHand = match.Participant1?.HandType == Types.HandType.Weak;

        // Each present participant gets a separate dispatch, so a failure for one player does not
        // stop the other. An empty slot is simply skipped.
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

        // The MatchCall change event is raised synchronously after both sends have started,
        // without waiting for either send to finish.
        NotifyDataChanged(tournament.Id, TournamentChange.MatchCall);
    }

    private Task DispatchMatchCalledAsync(int tournamentId, int matchId, int playerId,
        byte tableNumber, string opponentName, bool opponentPlaysWeakHand)
    {
        // All services in bha are started together. If any one of them throws, the combined task
        // faults, but the other sends still run to completion. If bha is empty, the result is an
        // already-completed task and nothing is logged.
        return Task.WhenAll(bha.Select(service =>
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
        // Only a faulted task reaches the log: NotOnRanToCompletion together with NotOnCanceled
        // leaves the faulted state alone. t.Exception is then the task's AggregateException.
        // ExecuteSynchronously runs the log call on the completing thread, which avoids scheduling
        // a second work item for a single log line.
        task.ContinueWith(t => bgp.LogWarning(t.Exception, "Failed to " + failureFormat, failureArgs),
            CancellationToken.None, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }
}
