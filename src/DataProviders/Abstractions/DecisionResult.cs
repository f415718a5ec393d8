using System.Collections.Generic;
using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// A successful decision: the decision row, the reports closed alongside,
/// the ban that was issued (null when the sanction was not a ban), and
/// the geo messages removed by a ban (empty otherwise).
/// </summary>
public sealed record DecisionResult(ModerationDecisionModel Decision, int ClosedReports, PlayerBanModel? Ban, List<int> DeletedGeoMessageIds, int DeletedPrivateMessages);
