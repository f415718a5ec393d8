/*
 * How match results are entered. PlayersWithOrganizerConfirm is 0 and the default.
 */
namespace ALDENO.Types;

public enum ResultInputMode : byte
{
    PlayersWithOrganizerConfirm = 0,
    OrganizerOnly = 1
}
