using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Models;
using ALDENO.Pagination;
using ALDENO.Tournaments;
using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Repository for managing tournaments.
/// </summary>
public interface ITournamentRepository
{
    /// <summary>
    /// Inserts the tournament and returns the stored model.
    /// </summary>
    Task<TournamentModel> CreateTournamentAsync(TournamentModel model, CancellationToken cancellationToken = default);
    /// <summary>
    /// The include flags control what is loaded; searchFrom enables the distance projection.
    /// Returns null when the id is unknown.
    /// </summary>
    Task<TournamentModel?> GetTournamentAsync(int tournamentId, bool includeParticipants = false, bool includeMatches = false, bool includeRounds = false, Point? searchFrom = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns one filtered page of tournaments plus updated page info; searchFrom enables distance
    /// filtering.
    /// </summary>
    Task<(List<TournamentModel> tournaments, PageInfo pageInfo)> GetTournamentsAsync(TournamentFilter filter, PageInfo pageInfo, Point? searchFrom = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Meters from the venue's point to the searcher's point (null when the venue or point is null),
    /// rounded to whole meters.
    /// </summary>
    Task<double?> GetTournamentDistanceAsync(int tournamentId, Point searchFrom, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the registration-phase tournament nearest to now, or null when there is none.
    /// </summary>
    Task<TournamentModel?> GetNearestRegistrationTournamentAsync(DateTime now, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns null when the tournament is missing. It never writes Recap; see SetRecapAsync.
    /// </summary>
    Task<TournamentModel?> UpdateTournamentAsync(TournamentModel model, CancellationToken cancellationToken = default);

    /// <summary>
    /// Record the Telegram channel announcement's message+chat ids on the tournament, so a native
    /// TournamentSaved bus consumer can edit the (unpinned) post in place. Round-trip free in-app endpoints
    /// can't call Telegram synchronously, so they publish and let the consumer look these ids up by
    /// TournamentId. Idempotent; only touches the two announcement columns.
    /// </summary>
    Task SetAnnouncementAsync(int tournamentId, int? announcementMessageId, long? announcementChatId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Persist the AI-authored post-event recap paragraph. NEVER part of
    /// <see cref="UpdateTournamentAsync"/> — the recap is written out-of-band by the generator after the
    /// transition to Finished, and a generic update would clobber/race it. Idempotent; only touches Recap.
    /// Callers are expected to <see cref="BumpVersionAsync"/> immediately after so the bus event republishes
    /// (recap lands ~5-30s post-finish, well after the original event).
    /// </summary>
    Task SetRecapAsync(int tournamentId, string recap, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bump <see cref="TournamentModel.Version"/> on a row without other changes.
    /// Used by the recap writer so the post-commit bus event has a version strictly greater than the one
    /// that shipped at the original Finished transition (the in-Saved recap fetch dirty-reads anyway, but a
    /// monotonic version keeps the consumer's dedupe-by-version honest). Idempotent; throws if the row is gone.
    /// </summary>
    Task<long> BumpVersionAsync(int tournamentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Edit-cascade wrapper around <see cref="UpdateTournamentAsync"/>: when <paramref name="resetConfirmations"/>
    /// is true, in the same transaction also flips confirmed non-organizer participants back to unconfirmed,
    /// drops open/reminded confirmation rows, and reverts still-Pending games — so
    /// the caller refreshes the chat's pending messages after a successful save. Returns the updated model
    /// plus the ids of the pending games that were reverted.
    /// </summary>
    Task<(TournamentModel Tournament, List<int> RevertedGameIds)> UpdateTournamentWithConfirmationResetAsync(TournamentModel model, bool resetConfirmations, CancellationToken cancellationToken = default);

    /// <summary>
    /// Looks up a participant by tournament and player id; returns null when the player is not in
    /// the tournament.
    /// </summary>
    Task<TournamentParticipantModel?> GetParticipantAsync(int tournamentId, int playerId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Looks up a participant by participant row id.
    /// </summary>
    Task<TournamentParticipantModel?> GetParticipantByIdAsync(int participantId, CancellationToken cancellationToken = default);
    /// <summary>
    /// When requireConfirmed is true, only a confirmed participation of the player counts.
    /// </summary>
    Task<bool> IsOrganizerOfPlayerAsync(int organizerId, int playerId, bool requireConfirmed = false, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the ids of live tournaments the player takes part in.
    /// </summary>
    Task<List<int>> GetLiveTournamentIdsForPlayerAsync(int playerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the participant row, which is nullable.
    /// </summary>
    Task<TournamentParticipantModel?> AddParticipantAsync(int tournamentId, int playerId, HandType handType, bool confirmed, CancellationToken cancellationToken = default);
    /// <summary>
    /// hardDelete chooses between removing the row and a softer removal.
    /// </summary>
    Task RemoveParticipantAsync(int participantId, bool hardDelete, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the participant row after confirmation; null when it is missing.
    /// </summary>
    Task<TournamentParticipantModel?> ConfirmParticipationAsync(int participantId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Changes which of the player's hands plays in this tournament.
    /// </summary>
    Task<TournamentParticipantModel?> UpdateParticipantHandTypeAsync(int participantId, HandType handType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Organizer override for this tournament's CURRENT rating reference, which may be a player's
    /// past-event rating rather than the standing one. Only meaningful pre-start (the value is
    /// "at filling time"); after the tournament starts it is informational and ignored. Pass
    /// null to clear back to the standing rating at start.
    /// </summary>
    Task<TournamentParticipantModel?> UpdateParticipantSeedRatingAsync(int participantId, int? seedRating, CancellationToken cancellationToken = default);
    /// <summary>
    /// Sets or clears the participant's paid flag.
    /// </summary>
    Task<TournamentParticipantModel?> SetParticipantPaidAsync(int participantId, bool paid, CancellationToken cancellationToken = default);
    /// <summary>
    /// Resets confirmations except for exceptPlayerId and returns the affected ids.
    /// </summary>
    Task<List<int>> ResetConfirmationsAsync(int tournamentId, int exceptPlayerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the tournament's co-organizers.
    /// </summary>
    Task<List<TournamentCoOrganizerModel>> GetCoOrganizersAsync(int tournamentId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Upsert: a repeated call updates canFinish and does not add a duplicate row.
    /// </summary>
    Task<TournamentCoOrganizerModel> AddOrUpdateCoOrganizerAsync(int tournamentId, int playerId, bool canFinish, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns null when the player is not a co-organizer.
    /// </summary>
    Task<TournamentCoOrganizerModel?> SetCoOrganizerCanFinishAsync(int tournamentId, int playerId, bool canFinish, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns false when there was nothing to remove.
    /// </summary>
    Task<bool> RemoveCoOrganizerAsync(int tournamentId, int playerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns all live (non-discarded) matches for the tournament ordered by table, concurrency stage, round, number.
    /// Pairing only: round-robin results (Result* columns) are not projected onto full/champion
    /// standings. Use <see cref="CalculateStandingsAsync"/> for that.
    /// </summary>
    Task<List<TournamentMatchModel>> GetMatchesAsync(int tournamentId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns null when the match id is unknown.
    /// </summary>
    Task<TournamentMatchModel?> GetMatchAsync(int matchId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the saved match, or null when it is missing.
    /// </summary>
    Task<TournamentMatchModel?> UpdateMatchAsync(TournamentMatchModel model, CancellationToken cancellationToken = default);
    /// <summary>
    /// Changes the table count and applies the given participant-to-table moves together with it.
    /// </summary>
    Task<TournamentModel?> SetTablesCountAsync(int tournamentId, byte tablesCount, IReadOnlyList<(int ParticipantId, byte TableNumber)> moves, CancellationToken cancellationToken = default);
    /// <summary>
    /// Sets the number of sets needed to win matches in the given stage.
    /// </summary>
    Task<TournamentModel?> SetStageSetsAsync(int tournamentId, TournamentStage stage, byte setsToWin, CancellationToken cancellationToken = default);
    /// <summary>
    /// Generates the match schedule for the given table count, type and schema.
    /// </summary>
    Task<List<TournamentMatchModel>> GenerateScheduleAsync(int tournamentId, byte tablesCount, TournamentType tournamentType, TournamentSchema schema, CancellationToken cancellationToken = default);
    /// <summary>
    /// Builds the second stage from the results of the first.
    /// </summary>
    Task<List<TournamentMatchModel>> BuildSecondStageAsync(int tournamentId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Participants still active in the tournament.
    /// </summary>
    Task<List<TournamentParticipantModel>> GetActiveParticipantsAsync(int tournamentId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Picks the next match to call to a table; returns null when none is ready.
    /// </summary>
    Task<TournamentMatchModel?> GetNextMatchToCallAsync(int tournamentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds the organizer-facing standings (the "leader board" tab of the tournament page).
    /// </summary>
    Task<List<TournamentStandingEntry>> CalculateStandingsAsync(int tournamentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Finishes the tournament and projects the round-robin results: assigns FinishPlace ranks where decided
    /// and stamps RatingDelta* on the participants. Structural writes (status, dates, results, places)
    /// happen in one transaction.
    /// </summary>
    Task<TournamentModel?> FinishTournamentAsync(int tournamentId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Cancels only the listed matches of this tournament.
    /// </summary>
    Task CancelMatchesAsync(int tournamentId, IReadOnlyList<int> matchIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Persists the final results projection for the tournament's participants in one transaction.
    /// Unknown participants in the map are skipped.
    /// </summary>
    Task PersistFinalResultsAsync(int tournamentId, IReadOnlyDictionary<int, (int? FinishPlace, int RatingDelta)>? resultsByParticipantId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stamps RatingDelta on participants of upcoming individual tournaments. Participants of any
    /// other state/type in the map are silently ignored — the caller derives deltas from confirmed
    /// games and pre-event seeds at recalculation time (finish/suspend/resume).
    /// </summary>
    Task UpdateParticipantsRatingDeltaAsync(IReadOnlyDictionary<int, int?> ratingDeltaByParticipantId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Lists the tournaments that are currently active.
    /// </summary>
    Task<List<TournamentModel>> GetActiveTournamentsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Native tournaments still in Registration whose StartDate is at or before the given time — everyone now sees a
    /// start-signup window, so an unstarted tournament must never sit in Registration past its StartDate. Oldest
    /// first; the background auto-confirm job confirms+starts them only when every member is confirmed, and surfaces
    /// the rest so the organizer chases the stragglers (hard rule: never confirm/start past StartDate).
    /// </summary>
    Task<List<TournamentModel>> GetExpiredRegistrationTournamentsAsync(DateTime startedBefore, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns submitted-but-not-yet-calculated native tournaments (Status = Submitted, starting on/after
    /// <paramref name="fromStartDate"/>) that have at least one participant, with that participant's undiscarded
    /// games and current national ratings — the native candidates for the automatic national-rating calculation
    /// (ALDENORating.CalculateTournamentAsync). Ordered oldest first.
    /// </summary>
    /// <param name="fromStartDate">Earliest tournament start date to include.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    Task<List<NativeTournamentRoster>> GetNativeTournamentRostersSinceAsync(DateTime fromStartDate, CancellationToken cancellationToken = default);
}
