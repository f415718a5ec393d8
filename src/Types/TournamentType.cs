/*
 * Byte-backed tournament formats with fixed values from 0 to 7. RoundRobin is the default.
 */
namespace ALDENO.Types;

public enum TournamentType : byte
{
    RoundRobin           = 0,
    SingleElimination    = 1,
    Mixed                = 2,
    League               = 3,
    DoubleRoundRobin     = 4,
    ConsolationShort     = 5,
    ConsolationLong      = 6,
    ConsolationMixed     = 7
}
