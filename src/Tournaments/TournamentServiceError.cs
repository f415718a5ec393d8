/*
 * Lists the failure reasons returned by the tournament service methods. Values are implicit, so
 * TournamentNotFound is 0 and the default, and each later member takes the next number by
 * position. Inserting or reordering members shifts every value after that point, and these numbers
 * do not match ErrorCode's.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Tournaments;

public enum TournamentServiceError
{
    TournamentNotFound,
    RegistrationClosed,
    AlreadyRegistered,
    TournamentFull,
    CannotCancelAfterStart,
    NotRegistered,
    RemovedByOrganizer,
    MatchNotFound,
    TournamentNotActive,
    OrganizerOnly,
    NotParticipant,
    MatchAlreadyCompleted,
    MatchNotStarted,
    MatchNotWaitingConfirmation,
    Forbidden,
    InvalidStatus,
    NotEnoughParticipants,
    OpenMatches,
    AlreadyFinishedOrCancelled,
    InvalidMatchStatus,
    MatchNotReady,
    TableOccupied,
    TableNumberRequired,
    TableNumberOutOfRange,
    ParticipantBusy,
    MatchNotOnTable,
    TablesCountBelowActive,
    ParticipantNotFound,
    AlreadyConfirmed,
    CannotRevertToDraftWithConfirmedParticipants,
    CannotEditActiveOrFinished,
    StartDateInPast,
    RequiredFieldsMissing,
    UnconfirmedParticipants,
    ParticipantRatingNotEligible,
    SetsOutOfRange,
    StageNotInFormat,
    MatchNotCompleted,
    MatchScoreLocked,
    MatchScoreTieNotAllowed,
    DuplicateGuestName,
    MatchScoreOutOfRange,
    SeedRatingOutOfRange,
    FinishNotAllowed,
    CoOrganizerLimitReached,
    CoOrganizerNotEligible,
    CoOrganizerNotFound,
    MatchNotRated,
    EditWindowExpired,
    LadderGameNotPending,
    /// <summary>
    /// Last member, with implicit value 50.
    /// </summary>
    CannotConfirmOwnScore
}
