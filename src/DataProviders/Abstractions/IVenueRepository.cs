using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Models;
using ALDENO.Pagination;
using ALDENO.Venues;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Read/write access for <see cref="VenueModel"/> rows (the "places to play" catalog entity).
/// </summary>
public interface IVenueRepository
{
    /// <summary>
    /// Adds a new venue (soft-unique by name + location).
    /// </summary>
    /// <param name="venue">The venue to create.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>The created venue.</returns>
    Task<VenueModel> CreateVenueAsync(VenueModel venue, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Returns the venue by id, or null when missing (never Discarded). Location is projected as
    /// DistanceMeters — meters from the venue's point to the searcher's when searchFrom is non-null.
    /// Tables and announcements are loaded on demand.
    /// </summary>
    Task<VenueModel?> GetVenueAsync(int venueId, bool includeTables = false, bool includeAnnouncements = false, Point? searchFrom = null, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Venue catalog search (never Discarded): optional Name substring and Point/Radius/Unit filters with
    /// DistanceMeters projected; ordered by distance when searchFrom!=null && Radius!=null, else by name;
    /// only DataModels materialize out of the queryable, never VenueDTOs.
    /// </summary>
    Task<(List<VenueModel> venues, PageInfo pageInfo)> GetVenuesAsync(VenueFilter filter, PageInfo pageInfo, Point? searchFrom, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Persists changes to the venue.
    /// </summary>
    Task UpdateVenueAsync(VenueModel venue, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// True when a live venue with the same (trimmed, ordinal-case-insensitive) name already exists within
    /// <paramref name="radiusMeters"/> of the given point — the soft-unique check for submissions.
    /// </summary>
    Task<bool> ExistsSimilarAsync(string name, Point point, double radiusMeters, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// The venue occupancy view for [fromUtc,toUtc) as one raw SQL call: FOR UPDATE lock, expire stale
    /// Pending bookings and deactivate stale blocks, then UNION live bookings with active blocks
    /// (blocks before requests, then start time, id); bookings expose PriceCents = PricePerHourCents*Guests
    /// (2h block); blocks expose BookedByPlayerName + NULL price.
    /// </summary>
    Task<List<VenueOccupancy>> GetOccupanciesAsync(int venueId, DateTime fromUtc, DateTime toUtc, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Books [fromUtc,toUtc) for playerId in ONE atomic SQL: FOR UPDATE lock, expire stale, reject
    /// active blocks then live-booking conflicts (the booking must be entirely free), insert one row
    /// per guest (Pending, or Confirmed with ConfirmedAt when autoConfirm); returns the new rows.
    /// Errors: Validation (bad input or venue inactive), Unavailable/PlayerLimitReached (conflict),
    /// PlayerInactive (playerId isn't an ACTIVE player). Capping banned players at quantity is the
    /// CALLER's job (it knows the perspective).
    /// </summary>
    Task<(VenueServiceError error, List<VenueBookingModel>? data)> CreateBookingAsync(int venueId, int playerId, DateTime fromUtc, DateTime toUtc, int quantity, decimal pricePerHour, bool autoConfirm, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Returns a single booking by ID (includes player nav), or null when not found.
    /// </summary>
    /// <param name="bookingId">The unique identifier of the booking to retrieve.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>The booking model if found; otherwise null.</returns>
    Task<VenueBookingModel?> GetBookingAsync(int bookingId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Booking history for one player+venue, recent bookings first.
    /// </summary>
    Task<List<VenueBookingModel>> GetPlayerBookingsAsync(int venueId, int playerId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Confirms a Pending booking: one atomic statement (venue must be active + no conflicting active
    /// block). Returns [updated booking]; missing/not Pending/blocked → []. (Last-writer-wins on a
    /// concurrent double-confirm: a second call sees Confirmed and returns [] — accepted for this flow.)
    /// </summary>
    Task<List<VenueBookingModel>> ConfirmBookingAsync(int bookingId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Cancels a booking or block in one transaction, either capturing the payment or releasing the
    /// booker's payment hold. Returns the updated booking/block rows so the caller builds DTOs from
    /// returned state.
    /// </summary>
    /// <param name="bookingId">The ID of the booking or block to cancel.</param>
    /// <param name="capture">Whether to capture the payment (true) or release the hold (false).</param>
    /// <param name="note">Optional note for the transaction.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>A list of updated booking/block rows.</returns>
    Task<List<VenueBookingModel>> CancelBookingAsync(int bookingId, bool capture, string? note, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Marks a non-refundable venue booking as completed in one atomic SQL statement: status Confirmed→
    /// Completed. This is the "money was taken at the venue — nothing moves in the wallet" flip. Returns [updated
    /// booking]; [] when the booking doesn't exist, isn't a non-refundable booking row, or isn't Confirmed.
    /// </summary>
    Task<List<VenueBookingModel>> CompleteBookingAsync(int bookingId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Returns all wallet transactions for a player in a venue, ordered by creation time descending
    /// (IX_VenueWalletTransaction_VenueId_PlayerId_CreatedAt-backed). Empty list if no transactions exist.
    /// </summary>
    Task<List<VenueWalletEntryModel>> GetWalletEntriesAsync(int venueId, int playerId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Manual wallet credit (with optional RequestId idempotency), surfacing the statement's MAX(id) as the
    /// entry's Id. Pass createdByUserId=&lt;userId&gt; for fixture seeding / owner top-ups; null is
    /// reserved for system credits.
    /// </summary>
    Task<VenueWalletEntryModel?> AddTopUpAsync(int venueId, int playerId, decimal amount, string? note, int? createdByUserId, string? requestId = null, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Blocks a range in one atomic statement (FOR UPDATE lock, expire stale; owner-authorized for a
    /// venue-scoped caller): every block over the range merges with no live-booking screening — never 412;
    /// owner-paid bookings are untouched. When <paramref name="publishAnnouncement"/>, adds an exact range
    /// paragraph with a matching BlockId. Returns all newly created block rows; [] on a bad range or
    /// nothing to block.
    /// </summary>
    /// <param name="venueId">The ID of the venue to block the range for.</param>
    /// <param name="fromUtc">The inclusive start of the block in UTC.</param>
    /// <param name="toUtc">The exclusive end of the block in UTC.</param>
    /// <param name="reason">Optional reason for the block.</param>
    /// <param name="publishAnnouncement">Whether to publish an announcement for the block.</param>
    /// <param name="authorUserId">The ID of the user requesting the block.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>A list of newly created block rows.</returns>
    Task<List<VenueBookingModel>> BlockRangeAsync(int venueId, DateTime fromUtc, DateTime toUtc, string? reason, bool publishAnnouncement, int authorUserId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Owner unblock: deactivates an active block, gated on VenueId so callers can't act across venues.
    /// Returns true when a block row was found and updated (false = no matching active block).
    /// </summary>
    /// <param name="venueId">The ID of the venue the block belongs to.</param>
    /// <param name="blockId">The unique identifier of the block to deactivate.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>True when a block row was found and updated, false otherwise.</returns>
    Task<bool> UnblockAsync(int venueId, int blockId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Returns the venue's announcements, newest first (id desc — IX_VenueAnnouncement_VenueId_Id-backed),
    /// never Discarded.
    /// </summary>
    /// <param name="venueId">The ID of the venue to get announcements for.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>A list of announcements.</returns>
    Task<List<VenueAnnouncementModel>> GetAnnouncementsAsync(int venueId, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Adds an announcement and returns the stored model.
    /// </summary>
    Task<VenueAnnouncementModel> AddAnnouncementAsync(VenueAnnouncementModel announcement, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Owner announcement delete — a SOFT delete (IsDiscarded=true): the message leaves the board feed but
    /// its photo stays on disk and the flagging metadata is preserved for later moderation. Gated on
    /// venue id so callers can't act across venues. Returns true when deleted, false when not found.
    /// </summary>
    /// <param name="venueId">The ID of the venue the announcement belongs to.</param>
    /// <param name="announcementId">The unique identifier of the announcement to delete.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>True when the announcement was deleted, false otherwise.</returns>
    Task<bool> RemoveAnnouncementAsync(int venueId, int announcementId, CancellationToken cancellationToken = default);
}
