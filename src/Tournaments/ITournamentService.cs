/*
 * Declares the asynchronous tournament operations: creating tournaments, registering and editing
 * participants, scheduling and scoring matches, moving a tournament through its lifecycle, and
 * managing co-organizers. Every member except NotifyPlayerRttfChangedAsync returns a nullable
 * TournamentServiceError, either alone or in a tuple beside nullable results, and some tuples
 * carry extra outputs such as counts or lists. Callers identify themselves by requesterId or
 * playerId, and many methods also take isOrganizer or isAdmin flags from the caller. Every method
 * accepts an optional CancellationToken.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Tournaments;

public interface ITournamentService
{
    /// <summary>
    /// Co-organizers can be given here as an optional list, or added one at a time later through
    /// AddCoOrganizerAsync.
    /// </summary>
    Task<(TournamentModel? value, TournamentServiceError? error)> CreateTournamentAsync(
        TournamentModel model, IReadOnlyList<CoOrganizerInput>? coOrganizers = null, CancellationToken ct = default);

    /// <summary>
    /// Returns the participant and the tournament together. handType picks whether the player
    /// enters with the Main or the Weak hand.
    /// </summary>
    Task<(TournamentParticipantModel? participant, TournamentModel? tournament, TournamentServiceError? error)>
        RegisterAsync(int tournamentId, int playerId, HandType handType, CancellationToken ct = default);

    Task<TournamentServiceError?> CancelRegistrationAsync(int tournamentId, int playerId, CancellationToken ct = default);

    /// <summary>
    /// Unlike RegisterAsync, this acts for someone else: requesterId and isOrganizer describe the
    /// caller, and playerId is the player being added.
    /// </summary>
    Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> AddParticipantAsync(
        int tournamentId, int playerId, HandType handType, int requesterId, bool isOrganizer,
        CancellationToken ct = default);

    /// <summary>
    /// Guests are identified by name rather than by a player id, and seedRating may be null.
    /// </summary>
    Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> AddGuestParticipantAsync(
        int tournamentId, string name, HandType handType, int? seedRating,
        int requesterId, bool isAdmin, CancellationToken ct = default);

    /// <summary>
    /// Identifies the entry by participantId, whereas RegisterAsync and CancelRegistrationAsync use
    /// playerId.
    /// </summary>
    Task<TournamentServiceError?> RemoveParticipantAsync(int tournamentId, int participantId, int requesterId,
        bool isOrganizer, CancellationToken ct = default);

    Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> ConfirmParticipationAsync(
        int tournamentId, int participantId, int requesterId, bool isOrganizer, CancellationToken ct = default);

    Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> SetParticipantHandAsync(
        int tournamentId, int participantId, HandType handType, int requesterId, bool isAdmin,
        CancellationToken ct = default);

    Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> SetParticipantSeedRatingAsync(
        int tournamentId, int participantId, int? seedRating, int requesterId, bool isAdmin,
        CancellationToken ct = default);

    Task<(TournamentParticipantModel? participant, TournamentServiceError? error)> SetParticipantPaidAsync(
        int tournamentId, int participantId, bool paid, int requesterId, bool isAdmin,
        CancellationToken ct = default);

    /// <summary>
    /// Besides the tournament, returns offline as a list of strings. Unlike the other two elements,
    /// that list is not nullable.
    /// </summary>
    Task<(TournamentModel? tournament, TournamentServiceError? error, IReadOnlyList<string> offline)>
        UpdateTournamentAsync(int tournamentId, int requesterId, bool isOrganizer, bool isAdmin,
        TournamentUpdate update, CancellationToken ct = default);

    /// <summary>
    /// Scores are decimals passed in order as score1 and score2. ConfirmScoreAsync takes no scores,
    /// only the confirming player.
    /// </summary>
    Task<(TournamentMatchModel? match, TournamentServiceError? error)> SubmitScoreAsync(
        int matchId, int tournamentId, int playerId, decimal score1, decimal score2, bool isOrganizer,
        CancellationToken ct = default);

    Task<(TournamentMatchModel? match, TournamentServiceError? error)> ConfirmScoreAsync(
        int matchId, int tournamentId, int playerId, bool isOrganizer, CancellationToken ct = default);

    /// <summary>
    /// Takes the table count as a byte, so it must be between 0 and 255, plus the format and an
    /// optional schema. Along with the tournament it returns matchesCount and groupCount.
    /// </summary>
    Task<(TournamentModel? tournament, TournamentServiceError? error, int matchesCount, int groupCount)>
        StartTournamentAsync(int tournamentId, int requesterId, byte tablesCount,
        TournamentType tournamentType, TournamentSchema? schema, CancellationToken ct = default);

    /// <summary>
    /// registerCompleted defaults to false when the caller omits it.
    /// </summary>
    Task<TournamentServiceError?> CancelTournamentAsync(int tournamentId, int requesterId,
        bool registerCompleted = false, CancellationToken ct = default);

    /// <summary>
    /// unratedGroups is a non-nullable list of group numbers returned with the finished tournament.
    /// </summary>
    Task<(TournamentModel? tournament, TournamentServiceError? error, IReadOnlyList<int> unratedGroups)>
        FinishTournamentAsync(int tournamentId, int requesterId, bool isAdmin, CancellationToken ct = default);

    /// <summary>
    /// tableNumber is optional here but required by MoveMatchAsync. replacedOnTable is a nullable
    /// byte returned next to the match.
    /// </summary>
    Task<(TournamentMatchModel? match, TournamentServiceError? error, byte? replacedOnTable)>
        CallMatchAsync(int tournamentId, int matchId, int requesterId, byte? tableNumber,
        CancellationToken ct = default);

    Task<(TournamentMatchModel? match, TournamentServiceError? error)> StartMatchAsync(
        int tournamentId, int matchId, int requesterId, bool isAdmin, CancellationToken ct = default);

    Task<(TournamentMatchModel? match, TournamentServiceError? error)> MoveMatchAsync(
        int tournamentId, int matchId, int requesterId, byte tableNumber, CancellationToken ct = default);

    Task<(TournamentMatchModel? match, TournamentServiceError? error)> UnassignMatchAsync(
        int tournamentId, int matchId, int requesterId, CancellationToken ct = default);

    Task<(TournamentModel? tournament, TournamentServiceError? error)> SetTablesCountAsync(
        int tournamentId, int requesterId, bool isOrganizer, byte tablesCount, CancellationToken ct = default);

    /// <summary>
    /// setsToWin is a byte and applies only to the one TournamentStage selected by stage.
    /// </summary>
    Task<(TournamentModel? tournament, TournamentServiceError? error)> SetStageSetsAsync(
        int tournamentId, int requesterId, bool isOrganizer, TournamentStage stage, byte setsToWin,
        CancellationToken ct = default);

    Task<(TournamentModel? tournament, TournamentServiceError? error)> SetRecapAsync(
        int tournamentId, int requesterId, bool isOrganizer, string? recap, CancellationToken ct = default);

    Task<(TournamentModel? tournament, TournamentServiceError? error)> AddCoOrganizerAsync(
        int tournamentId, int requesterId, bool isAdmin, int playerId, bool canFinish,
        CancellationToken ct = default);

    Task<(TournamentModel? tournament, TournamentServiceError? error)> SetCoOrganizerCanFinishAsync(
        int tournamentId, int requesterId, bool isAdmin, int playerId, bool canFinish,
        CancellationToken ct = default);

    Task<(TournamentModel? tournament, TournamentServiceError? error)> RemoveCoOrganizerAsync(
        int tournamentId, int requesterId, bool isAdmin, int playerId, CancellationToken ct = default);

    Task<(TournamentMatchModel? match, TournamentServiceError? error)> RecordWalkoverAsync(
        int tournamentId, int matchId, int winnerId, int requesterId, CancellationToken ct = default);

    /// <summary>
    /// impact is a non-nullable ScoreEditImpact, so it always holds a value, even when error is
    /// set. Its default is NoDownstreamEffect.
    /// </summary>
    Task<(TournamentMatchModel? match, ScoreEditImpact impact, TournamentServiceError? error)>
        EditMatchScoreAsync(int tournamentId, int matchId, int requesterId, bool isOrganizer,
            bool isAdmin, decimal score1, decimal score2, CancellationToken ct = default);

    Task<(TournamentMatchModel? match, TournamentServiceError? error)> CancelMatchAsync(
        int tournamentId, int matchId, int requesterId, bool isOrganizer, bool isAdmin,
        CancellationToken ct = default);

    /// <summary>
    /// The only member that returns a plain Task, with no result and no error value.
    /// </summary>
    Task NotifyPlayerRttfChangedAsync(int playerId, CancellationToken ct = default);
}
