using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// A successful ban lift: the decision row and the ban that was just lifted.
/// </summary>
public sealed record LiftResult(ModerationDecisionModel Decision, PlayerBanModel Ban);
