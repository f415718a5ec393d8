/*
 * Dashboard period lengths. Week is 0 and the default.
 */
namespace ALDENO.Types.ApiResponses;

public enum DashboardPeriodKind
{
    Week,
    Month,
    Year
}
