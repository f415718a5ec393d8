/*
 * Declares venue operations: listing and lookup, creation and ownership claims, bookings and
 * availability, per-player balances and wallet entries, range blocks, announcements, and chat
 * linking. Results come in several shapes: VenueResult or BookingResult for venue and booking
 * changes, a bare VenueServiceError for others, and tuples that pair a VenueServiceError with
 * data. CanManage is the only synchronous member, and it works on a VenueModel already loaded.
 * Most management methods take callerId together with an isAdmin flag from the caller.
 */
using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Models;
using ALDENO.Pagination;
using ALDENO.Types;

namespace ALDENO.Venues;

public interface IVenueService
{
    /// <summary>
    /// Takes a PageInfo and returns one beside the items. searchFrom is a NetTopologySuite Point
    /// and may be null.
    /// </summary>
    Task<(List<VenueModel> items, PageInfo pageInfo)> ListVenuesAsync(string? query, bool mine, bool bookableOnly,
        int callerId, Point? searchFrom, PageInfo pageInfo, CancellationToken cancellationToken = default);

    /// <summary>
    /// includeTables and includeAnnouncements select which related data come with the venue.
    /// </summary>
    Task<VenueModel?> GetVenueAsync(int venueId, bool includeTables, bool includeAnnouncements,
        Point? searchFrom, CancellationToken cancellationToken = default);

    Task<VenueResult> CreateVenueAsync(CreateVenueInput input, int createdByPlayerId,
        CancellationToken cancellationToken = default);

    Task<VenueResult> UpdateVenueAsync(int venueId, UpdateVenueInput input, int callerId, bool isAdmin,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes callerId but no isAdmin flag, unlike ResolveClaimAsync. contact may be null.
    /// </summary>
    Task<VenueResult> ClaimAsync(int venueId, int callerId, VenueClaimRole role, string? contact,
        CancellationToken cancellationToken = default);

    Task<VenueResult> ResolveClaimAsync(int venueId, bool approve, int callerId, bool isAdmin,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous check on a VenueModel already in memory, given a player id and an admin flag.
    /// </summary>
    bool CanManage(VenueModel venue, int playerId, bool isAdmin);

    /// <summary>
    /// Availability is asked for one calendar date and comes back as slots paired with an error
    /// value.
    /// </summary>
    Task<(VenueServiceError error, List<VenueSlotAvailability> slots)> GetAvailabilityAsync(int venueId,
        DateOnly date, CancellationToken cancellationToken = default);

    /// <summary>
    /// The window bounds are named as UTC, but DateTime itself does not enforce that Kind.
    /// </summary>
    Task<BookingResult> BookAsync(int venueId, int playerId, DateTime fromUtc, DateTime toUtc, int quantity,
        CancellationToken cancellationToken = default);

    Task<List<VenueBookingModel>> GetPlayerBookingsAsync(int venueId, int playerId,
        CancellationToken cancellationToken = default);

    Task<BookingResult> CancelBookingAsync(int bookingId, int callerId, bool isAdmin,
        CancellationToken cancellationToken = default);

    Task<BookingResult> ConfirmBookingAsync(int bookingId, int callerId, bool isAdmin,
        CancellationToken cancellationToken = default);

    Task<BookingResult> DeclineBookingAsync(int bookingId, int callerId, bool isAdmin,
        CancellationToken cancellationToken = default);

    Task<BookingResult> CompleteBookingAsync(int bookingId, int callerId, bool isAdmin,
        CancellationToken cancellationToken = default);

    Task<VenueBalance> GetBalanceAsync(int venueId, int playerId, CancellationToken cancellationToken = default);

    Task<List<VenueWalletEntryModel>> GetWalletEntriesAsync(int venueId, int playerId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// requestId is an optional string that defaults to null. amount is a decimal.
    /// </summary>
    Task<VenueServiceError> TopUpAsync(int venueId, int targetPlayerId, decimal amount, int callerId, bool isAdmin,
        string? requestId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the affected bookings together with the error. reason may be null, and
    /// publishAnnouncement is passed alongside the UTC range.
    /// </summary>
    Task<(VenueServiceError error, List<VenueBookingModel> affected)> BlockRangeAsync(int venueId, DateTime fromUtc,
        DateTime toUtc, string? reason, bool publishAnnouncement, int callerId, bool isAdmin,
        CancellationToken cancellationToken = default);

    Task<VenueServiceError> UnblockAsync(int venueId, int blockId, int callerId, bool isAdmin,
        CancellationToken cancellationToken = default);

    Task<List<VenueAnnouncementModel>> GetAnnouncementsAsync(int venueId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// text is required, while title, fromUtc and toUtc may each be null.
    /// </summary>
    Task<(VenueServiceError error, VenueAnnouncementModel? announcement)> AddAnnouncementAsync(int venueId,
        VenueAnnouncementKind kind, string? title, string text, DateTime? fromUtc, DateTime? toUtc, bool isPinned,
        int callerId, bool isAdmin, CancellationToken cancellationToken = default);

    Task<VenueServiceError> RemoveAnnouncementAsync(int venueId, int announcementId, int callerId, bool isAdmin,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// threadId may be null. UnlinkChatAsync takes no chat id, only the venue.
    /// </summary>
    Task<VenueServiceError> LinkChatAsync(int venueId, int chatId, int? threadId, int callerId, bool isAdmin,
        CancellationToken cancellationToken = default);

    Task<VenueServiceError> UnlinkChatAsync(int venueId, int callerId, bool isAdmin,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// None is the first member, so it is 0 and the default value. The other members are numbered by
/// position.
/// </summary>
public enum VenueServiceError
{
    None,
    VenueNotFound,
    AccessDenied,
    LocationRequired,
    AlreadyOwned,
    ClaimPending,
    BookingNotAvailable,
    InvalidWindow,
    SlotUnavailable,
    InsufficientBalance,
    BookingNotFound,
    InvalidBookingStatus,
    ReservedRemainderOutOfRange,
    AnnouncementNotFound,
    BlockNotFound,
    ChatNotFound,
    InvalidAmount
}
