/*
 * Plain data passed to and from venue operations: an update input, result wrappers that pair an
 * error code with an optional payload, and value types for occupancy intervals and hourly slot
 * counts.
 */
using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Venues;

public record UpdateVenueInput(
    string Name,
    string ShortName,
    Point Location,
    string? Address,
    string? City,
    string? OpeningHours,
    string? Phone,
    string? Telegram,
    string? Site,
    string? Description,
    int? TablesCount,
    decimal? PricePerHour,
    int? ReservedRemainder,
    bool? AutoConfirmBookings,
    string? TimeZone);

public record VenueResult(VenueServiceError Error, VenueModel? Venue)
{
    /// <summary>
    /// True only when Error is None; Venue is nullable, so check it separately.
    /// </summary>
    public bool Ok => Error == VenueServiceError.None;
}

public record BookingResult(VenueServiceError Error, List<VenueBookingModel>? Bookings)
{
    public bool Ok => Error == VenueServiceError.None;
}

/// <summary>
/// A readonly record struct, so instances compare by value and are copied on assignment.
/// </summary>
public readonly record struct VenueOccupancy(
    VenueOccupancySource Source,
    int Quantity,
    DateTime FromUtc,
    DateTime ToUtc);

public readonly record struct VenueSlotAvailability(
    DateTime HourUtc,
    int Capacity,
    int Free,
    int Blocked,
    int Booked);
