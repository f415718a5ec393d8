using ALDENO.DataProviders.Models;

namespace ALDENO.Services.Abstractions;

/// <summary>
/// Alerts to moderators: named here (no Telegram/Email leak), implemented
/// where every channel lives.
/// </summary>
public interface IModerationAlerts
{
	/// <summary>A fresh report against <paramref name="targetPlayerId"/>.</summary>
	Task ReportedAsync(int targetPlayerId, CancellationToken cancellationToken = default);

	/// <summary>A decision just applied.</summary>
	Task DecidedAsync(ModerationDecisionModel decision, CancellationToken cancellationToken = default);
}
