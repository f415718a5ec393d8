/*
 * Holds optional tournament query criteria in an immutable record with value equality; unset
 * nullable properties stay null and unset flags stay false.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using ALDENO.Types;

namespace ALDENO.DataProviders;

public record TournamentFilter
{
    public TournamentStatus? Status { get; init; }

    /// <summary>
    /// Status and Statuses are independent; nothing here reconciles them when both are set.
    /// </summary>
    public IReadOnlyCollection<TournamentStatus>? Statuses { get; init; }

    public TournamentType? TournamentType { get; init; }

    public int? ChatId { get; init; }

    public int? OrganizerId { get; init; }

    public int? ExcludeDraftsNotOwnedBy { get; init; }

    public int? ParticipantOrOrganizerId { get; init; }

    public bool HideExpiredRegistrations { get; init; }

    public bool HideEmptyCancelled { get; init; }

    public bool IncludeMatchesForActive { get; init; }
}
