/*
 * Sources of venue occupancy with fixed values. Booking is 0 and the default.
 */
namespace ALDENO.Types;

public enum VenueOccupancySource : byte
{
    Booking = 0,
    Tournament = 1,
    Block = 2
}
