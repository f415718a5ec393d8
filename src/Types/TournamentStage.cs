/*
 * Byte values are implicit: Groups is 0, Bracket 1 and Single 2, so member order sets them.
 */
namespace ALDENO.Types;

public enum TournamentStage : byte
{
    Groups,
    Bracket,
    Single
}
