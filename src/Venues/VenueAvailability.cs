using System;
using System.Collections.Generic;

namespace ALDENO.Venues;

/// <summary>
/// Pure, side-effect-free venue slot math.
///
/// SCHEDULING MODEL (slot-based, not time-range): a venue is a finite pool of
/// <c>tablesCount</c> bookable tables. Against EVERY slot, the venue's
/// commitments at that slot are:
///
///   1. Bookings         — counted as a session load. They do NOT subtract
///                         from Free; they only reduce the second free value
///                         reported next to it.
///
///   2. Reservations     — each reservation occupies its quantity of tables
///                         (at least 1). A reservation with no positive
///                         quantity is a venue-busy sentinel: it occupies the
///                         WHOLE pool and leaves no free table.
///
/// The computed quantity is POOL SATURATION from reservations:
///
///   Free(slot) = tablesCount − ReservationTables(slot) − reservedRemainder
///                        (clamped to ≥0)
///
/// where <paramref name="reservedRemainder"/> is a number of tables that no
/// NEW reservation may take. This is pure: no DB, no clock.
/// </summary>
public static class VenueAvailability
{
    /// <summary>Slot step: 1 hour.</summary>
    public static readonly TimeSpan SlotStep = TimeSpan.FromHours(1);

    /// <summary>Computes per-SlotStep availability across a window.</summary>
    public static List<VenueSlotAvailability> ForWindow(
        IReadOnlyCollection<VenueOccupancy> occupancies,
        int tablesCount,
        int reservedRemainder,
        DateTime fromUtc,
        DateTime toUtc)
    {
        var slots = new List<VenueSlotAvailability>();
        var t = fromUtc;
        // The window is half-open, so an empty or inverted window yields no slots. Slots step from
        // fromUtc itself, so an unaligned start gives unaligned slot times.
        while (t < toUtc)
        {
            slots.Add(At(occupancies, tablesCount, reservedRemainder, t));
            t += SlotStep;
        }
        return slots;
    }

    /// <summary>
    /// Availability at a single slot hour.
    ///
    /// SLOT-BASED MODEL: Free = tablesCount − reservation tables − reservedRemainder.
    /// Bookings never subtract from Free; they are subtracted only from the second
    /// free value. A venue-busy reservation (no positive quantity) blocks the entire
    /// pool, so Free is 0.
    /// </summary>
    public static VenueSlotAvailability At(
        IReadOnlyCollection<VenueOccupancy> occupancies,
        int tablesCount,
        int reservedRemainder,
        DateTime hourUtc)
    {
        var res = 0;
        var bookings = 0;
        var anyVenueBusy = false;

        foreach (var o in occupancies)
        {
            if (!Covers(o, hourUtc)) continue;
            // A booking is never the venue-busy sentinel. A booking row with zero or negative
            // quantity still counts as one.
            var venueBusy = o.Source != VenueOccupancySource.Booking && o.Quantity <= 0;
            // Clamp the magnitude to >=1 for any non-busy row so no negative value
            // reaches the subtraction; the venue-busy sentinel takes the whole pool.
            var count = venueBusy ? tablesCount : System.Math.Max(1, o.Quantity);

            if (o.Source == VenueOccupancySource.Booking)
                bookings += count;
            else
            {
                // Sums may exceed tablesCount, for example when a sentinel adds the whole pool on
                // top of other reservations; the clamp below keeps the free values at zero or
                // above.
                res += count;
                // One sentinel row is enough to block the slot, whatever the other rows add.
                anyVenueBusy |= venueBusy;
            }
        }

        // A venue-busy sentinel occupies the whole pool, so Free = 0.
        // The sentinel forces zero even when reservedRemainder is zero or negative.
        var freeNew = anyVenueBusy
            ? 0
            : System.Math.Max(0, tablesCount - res - reservedRemainder);
        // Bookings reduce only this second value. For example, 10 tables, 3 reserved and a
        // remainder of 2 give 5; with 7 bookings this value clamps to 0.
        var free = System.Math.Max(0, freeNew - bookings);
        return new VenueSlotAvailability(hourUtc, freeNew, free, res, bookings);
    }

    /// <summary>
    /// Minimum Free across [fromUtc,toUtc); 0 when the window holds no slot.
    /// </summary>
    public static int MinFree(
        IReadOnlyCollection<VenueOccupancy> occupancies,
        int tablesCount,
        int reservedRemainder,
        DateTime fromUtc,
        DateTime toUtc)
    {
        // int.MaxValue marks that no slot was visited, so an empty window returns 0 rather than
        // int.MaxValue.
        var min = int.MaxValue;
        var t = fromUtc;
        while (t < toUtc)
        {
            var v = At(occupancies, tablesCount, reservedRemainder, t);
            if (v.Free < min) min = v.Free;
            t += SlotStep;
        }
        return min == int.MaxValue ? 0 : min;
    }

    // An occupancy covers a slot iff FromUtc <= slot < ToUtc.
    private static bool Covers(VenueOccupancy o, DateTime hourUtc)
        => hourUtc >= o.FromUtc && hourUtc < o.ToUtc;
}
