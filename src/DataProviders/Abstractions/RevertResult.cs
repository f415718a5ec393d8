using System.Collections.Generic;
using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// A successful revert: the decision row, the ban that was lifted (only
/// when what the revert lifted was some other decision's ban; null when
/// the reverted decision was itself the ban, or issued none), and the
/// geo messages a lifted ban had deleted.
/// </summary>
public sealed record RevertResult(ModerationDecisionModel Decision, PlayerBanModel? LiftedBan, List<int> RestoredGeoMessageIds, int RestoredPrivateMessages);
