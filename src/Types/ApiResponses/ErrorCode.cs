/*
 * Lists API error codes, each with a fixed integer value and a DataAnnotations Display name that
 * gives its readable label. Values run from 0 to 77 without gaps, one per member.
 */
using System.ComponentModel.DataAnnotations;

namespace ALDENO.Types.ApiResponses;

/// <summary>
/// Values are explicit, so a new member added without one takes the previous value plus one. Placed
/// right after PasswordRequired = 20, it would get 21 and clash with TournamentNotFound.
/// </summary>
public enum ErrorCode
{
    /// <summary>
    /// Exception is 0, so default(ErrorCode) and any uninitialised ErrorCode field read as this
    /// unclassified case.
    /// </summary>
    [Display(Name = "Unclassified Exception")]
    Exception = 0,
    [Display(Name = "Invalid Credentials")]
    InvalidCredentials = 1,
    [Display(Name = "Account Deleted")]
    AccountDeleted = 2,
    [Display(Name = "Invalid Token")]
    InvalidToken = 3,
    [Display(Name = "No Email Detected")]
    NoEmailDetected = 4,
    [Display(Name = "Token Not Found")]
    TokenNotFound = 5,
    [Display(Name = "Invalid Telegram Token")]
    InvalidTelegramToken = 6,
    [Display(Name = "Player Not Found")]
    PlayerNotFound = 7,
    [Display(Name = "Not Implemented")]
    NotImplemented = 8,
    [Display(Name = "Admin Access Required")]
    AdminAccessRequired = 9,
    [Display(Name = "Game Not Found")]
    GameNotFound = 10,
    [Display(Name = "Game Already Discarded")]
    GameAlreadyDiscarded = 11,
    [Display(Name = "Game Already Confirmed")]
    GameAlreadyConfirmed = 12,
    [Display(Name = "Game Expired")]
    GameExpired = 13,
    [Display(Name = "Invalid Or Expired Reset Token")]
    InvalidOrExpiredResetToken = 14,
    [Display(Name = "Email Not Confirmed")]
    EmailNotConfirmed = 15,
    [Display(Name = "Email Already Registered")]
    EmailAlreadyRegistered = 16,
    /// <summary>
    /// Here the Display name differs from the member name: EmailTaken is shown as "Email Already In
    /// Use".
    /// </summary>
    [Display(Name = "Email Already In Use")]
    EmailTaken = 17,
    [Display(Name = "Invalid Or Expired Confirmation Token")]
    InvalidOrExpiredConfirmationToken = 18,
    [Display(Name = "Validation Failed")]
    ValidationFailed = 19,
    [Display(Name = "Password Required")]
    PasswordRequired = 20,
    /// <summary>
    /// From 21 onward many names match TournamentServiceError members, such as TournamentFull or
    /// TableOccupied, but the two enums number them differently. TournamentFull is 30 here and 3
    /// there.
    /// </summary>
    [Display(Name = "Tournament Not Found")]
    TournamentNotFound = 21,
    [Display(Name = "Invalid Tournament Status")]
    InvalidTournamentStatus = 22,
    [Display(Name = "Already Registered")]
    AlreadyRegistered = 23,
    [Display(Name = "Registration Filters Not Met")]
    RegistrationFiltersNotMet = 24,
    [Display(Name = "Match Not Found")]
    MatchNotFound = 25,
    [Display(Name = "Organizer Access Required")]
    OrganizerAccessRequired = 26,
    [Display(Name = "Too Many Requests")]
    TooManyRequests = 27,
    [Display(Name = "Participant Not Found")]
    ParticipantNotFound = 28,
    [Display(Name = "Removed By Organizer")]
    RemovedByOrganizer = 29,
    [Display(Name = "Tournament Full")]
    TournamentFull = 30,
    [Display(Name = "Unconfirmed Participants")]
    UnconfirmedParticipants = 31,
    [Display(Name = "Participant Rating Not Eligible")]
    ParticipantRatingNotEligible = 32,
    [Display(Name = "Not Enough Participants")]
    NotEnoughParticipants = 33,
    [Display(Name = "Table Occupied")]
    TableOccupied = 34,
    [Display(Name = "Table Number Required")]
    TableNumberRequired = 35,
    [Display(Name = "Table Number Out Of Range")]
    TableNumberOutOfRange = 36,
    [Display(Name = "Participant Busy")]
    ParticipantBusy = 37,
    [Display(Name = "Match Not On Table")]
    MatchNotOnTable = 38,
    [Display(Name = "Match Not Started")]
    MatchNotStarted = 39,
    [Display(Name = "Sets Out Of Range")]
    SetsOutOfRange = 40,
    [Display(Name = "Stage Not In Format")]
    StageNotInFormat = 41,
    [Display(Name = "Match Not Completed")]
    MatchNotCompleted = 42,
    [Display(Name = "Match Score Locked")]
    MatchScoreLocked = 43,
    [Display(Name = "Match Score Tie Not Allowed")]
    MatchScoreTieNotAllowed = 44,
    [Display(Name = "Duplicate Guest Name")]
    DuplicateGuestName = 45,
    [Display(Name = "Match Score Out Of Range")]
    MatchScoreOutOfRange = 46,
    /// <summary>
    /// RTTF codes occupy the consecutive block from 47 to 54.
    /// </summary>
    [Display(Name = "RTTF Profile Not Found")]
    RttfProfileNotFound = 47,
    [Display(Name = "RTTF Unavailable")]
    RttfUnavailable = 48,
    [Display(Name = "RTTF Parsing Error")]
    RttfParsingError = 49,
    [Display(Name = "RTTF Profile Already Linked")]
    RttfProfileAlreadyLinked = 50,
    [Display(Name = "RTTF Unlink Forbidden")]
    RttfUnlinkForbidden = 51,
    /// <summary>
    /// The Display name leaves out "Profile" and reads "RTTF Already Confirmed".
    /// </summary>
    [Display(Name = "RTTF Already Confirmed")]
    RttfProfileAlreadyConfirmed = 52,
    [Display(Name = "RTTF Link Forbidden")]
    RttfLinkForbidden = 53,
    [Display(Name = "RTTF Merge Conflict")]
    RttfMergeConflict = 54,
    [Display(Name = "Seed Rating Out Of Range")]
    SeedRatingOutOfRange = 55,
    [Display(Name = "Finish Not Allowed")]
    FinishNotAllowed = 56,
    /// <summary>
    /// The Display names for 57 to 59 hyphenate "Co-Organizer", unlike the member names.
    /// </summary>
    [Display(Name = "Co-Organizer Limit Reached")]
    CoOrganizerLimitReached = 57,
    [Display(Name = "Co-Organizer Not Eligible")]
    CoOrganizerNotEligible = 58,
    [Display(Name = "Co-Organizer Not Found")]
    CoOrganizerNotFound = 59,
    [Display(Name = "Main Hand Already Set")]
    MainHandAlreadySet = 60,
    [Display(Name = "RTTF Export Not Supported")]
    RttfExportNotSupported = 61,
    /// <summary>
    /// Venue and booking codes from 62 to 75 have similarly named VenueServiceError members, often
    /// shorter, such as InsufficientVenueBalance here and InsufficientBalance there.
    /// </summary>
    [Display(Name = "Venue Not Found")]
    VenueNotFound = 62,
    [Display(Name = "Venue Access Required")]
    VenueAccessRequired = 63,
    [Display(Name = "Venue Location Required")]
    VenueLocationRequired = 64,
    [Display(Name = "Venue Already Owned")]
    VenueAlreadyOwned = 65,
    [Display(Name = "Venue Claim Pending")]
    VenueClaimPending = 66,
    [Display(Name = "Venue Booking Not Available")]
    VenueBookingNotAvailable = 67,
    [Display(Name = "Invalid Booking Window")]
    InvalidBookingWindow = 68,
    [Display(Name = "Booking Slot Unavailable")]
    BookingSlotUnavailable = 69,
    [Display(Name = "Insufficient Venue Balance")]
    InsufficientVenueBalance = 70,
    [Display(Name = "Booking Not Found")]
    BookingNotFound = 71,
    [Display(Name = "Invalid Booking Status")]
    InvalidBookingStatus = 72,
    [Display(Name = "Reserved Remainder Out Of Range")]
    ReservedRemainderOutOfRange = 73,
    /// <summary>
    /// The Display names of this member and VenueBlockNotFound drop the Venue prefix.
    /// </summary>
    [Display(Name = "Announcement Not Found")]
    VenueAnnouncementNotFound = 74,
    [Display(Name = "Block Not Found")]
    VenueBlockNotFound = 75,
    /// <summary>
    /// 76 and 77 share their names with TournamentServiceError.MatchNotRated and EditWindowExpired.
    /// </summary>
    [Display(Name = "Match Not Rated")]
    MatchNotRated = 76,
    [Display(Name = "Edit Window Expired")]
    EditWindowExpired = 77
}
