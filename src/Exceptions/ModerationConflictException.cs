using ALDENO.DataProviders.Models;

namespace ALDENO.Exceptions;

/// <summary>
/// A decision would duplicate one that is already in force: all the reports are decided
/// already, or the player already has an equal or wider active ban. Carries the rows that
/// make the pair, so the client can tell which.
/// </summary>
public class ModerationConflictException : Exception
{
    /// <summary>
    /// Both arguments are stored as given; either may be null, so the client has to check which row
    /// explains the conflict.
    /// </summary>
    public ModerationConflictException(ModerationDecisionModel decision, PlayerBanModel ban)
        : base("The player's reports are decided already, or an equal or wider ban is in force")
    {
        Decision = decision;
        Ban = ban;
    }

    /// <summary>
    /// Null when the conflict comes from an existing ban rather than from reports already decided.
    /// </summary>
    public ModerationDecisionModel? Decision { get; }

    public PlayerBanModel? Ban { get; }
}
