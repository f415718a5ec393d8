/*
 * Byte-backed lifecycle states with fixed values. Draft is 0 and the default.
 */
namespace ALDENO.Types;

public enum TournamentStatus : byte
{
    Draft = 0,
    Registration = 1,
    Active = 2,
    Finished = 3,
    Cancelled = 4
}
