/*
 * Byte values are implicit, by position: Scheduled is 0 and Cancelled is 6, so reordering the
 * members changes them.
 */
namespace ALDENO.Types;

public enum TournamentMatchStatus : byte
{
    Scheduled,
    Called,
    Active,
    InProgress,
    Completed,
    Walkover,
    Cancelled
}
