/*
 * Dashboard outcomes, including Draw. Win is 0 and the default.
 */
namespace ALDENO.Types.ApiResponses;

public enum DashboardResult
{
    Win,
    Loss,
    Draw
}
