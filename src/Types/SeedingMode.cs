/*
 * Byte-backed seeding modes with fixed values. Snake is 0 and the default.
 */
namespace ALDENO.Types;

public enum SeedingMode : byte
{
    Snake = 0,
    Rating = 1,
    Even = 2
}
