using ALDENO.Types;

namespace ALDENO.Tournaments;

/// <summary>
/// Rules that depend on the tournament type.
/// </summary>
public static class TournamentTypePolicy
{
    /// <summary>
    /// Formats without a bracket (round robin, double round robin, league) let players record a
    /// scheduled match themselves; a bracket match waits for its call.
    /// </summary>
    public static bool AllowsSelfScheduledScores(TournamentType type) =>
        type is TournamentType.RoundRobin or TournamentType.DoubleRoundRobin or TournamentType.League;
}
