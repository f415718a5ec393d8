/*
 * Decides whether a participant still has to confirm taking part, as an expression for filtering
 * participant queries (Awaits) and as a check on a loaded tournament (IsAwaited).
 */
namespace ALDENO.Tournaments;

using System;
using System.Linq;
using System.Linq.Expressions;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

public static class ParticipationConfirmation
{
    /// <summary>
    /// Pending means not removed, declined, left or confirmed and not the organizer, while the
    /// tournament is an active ladder, open for registration, or a draft in which the player is a
    /// co-organizer.
    /// </summary>
    public static readonly Expression<Func<TournamentParticipantModel, bool>> Awaits = p =>
        p.RemovedAt == null && p.DeclinedAt == null && p.LeftAt == null && !p.Confirmed && p.PlayerId != p.Tournament.OrganizerId
        && (p.Tournament.Status == TournamentStatus.Active && p.Tournament.TournamentType == TournamentType.Ladder || p.Tournament.Status == TournamentStatus.Registration || (p.Tournament.Status == TournamentStatus.Draft && p.Tournament.CoOrganizers.Any(c => c.PlayerId == p.PlayerId)));

    public static bool IsAwaited(TournamentModel tournament, int playerId)
    {
        // Player ids of 0 or below are never awaited.
        return playerId > 0 &&
               tournament.OrganizerId != playerId &&
               tournament.Participants.Any(p => p.PlayerId == playerId && p.IsActive && !p.Confirmed) &&
               tournament.Status switch
               {
                   TournamentStatus.Registration => true,
                   TournamentStatus.Active => tournament.TournamentType == TournamentType.Ladder,
                   TournamentStatus.Draft => tournament.CoOrganizers.Any(c => c.PlayerId == playerId),
                   _ => false
               };
    }

    public static bool IsOpenInvitation(TournamentParticipantModel participant)
    {
        return !participant.Confirmed && !participant.IsSelfRegistered;
    }
}
