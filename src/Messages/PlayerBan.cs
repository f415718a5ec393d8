/*
 * Immutable ban record built field by field from the stored ban model, with a check of whether it
 * still applies at a given time.
 */
using System;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Messages;

/// <summary>Bot-facing ban view (Id + fields, not the EF entity).</summary>
public sealed record PlayerBan(
	int Id,
	int PlayerId,
	BanScope Scope,
	ReportReason Reason,
	string Comment,
	DateTime? Until,
	DateTime CreatedAt,
	int DecisionId)
{
	/// <summary>
	/// A null Until never expires; otherwise the ban ends exactly at Until, so now equal to Until
	/// is already inactive.
	/// </summary>
	public bool IsActive(DateTime now) => Until is null || Until > now;

	public static PlayerBan From(PlayerBanModel ban) =>
		new(ban.Id, ban.PlayerId, ban.Scope, ban.Reason, ban.Comment, ban.Until, ban.CreatedAt, ban.DecisionId);
}
