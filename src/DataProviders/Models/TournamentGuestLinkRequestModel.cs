/*
 * Maps a request to link a tournament participant to a player account, with its lifecycle status
 * and who decided it and when.
 */
using ALDENO.Types;

using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;

namespace ALDENO.DataProviders.Models;

[Table("TournamentGuestLinkRequests")]
public class TournamentGuestLinkRequestModel
{
    [System.ComponentModel.DataAnnotations.Key]
    public int Id { get; set; }

    /// <summary>
    /// This is an expression tree rather than a compiled delegate, so a LINQ provider can turn the
    /// pending filter into SQL.
    /// </summary>
    public static readonly Expression<Func<TournamentGuestLinkRequestModel, bool>> IsPending = r => r.Status == GuestLinkRequestStatus.Pending;

    public int TournamentId { get; set; }
    public TournamentModel? Tournament { get; set; }

    public int ParticipantId { get; set; }
    public TournamentParticipantModel? Participant { get; set; }

    public int PlayerId { get; set; }
    public PlayerModel? Player { get; set; }

    /// <summary>
    /// The database enum holds the status by name, so these labels must match the
    /// GuestLinkRequestStatus member names.
    /// </summary>
    [Column(TypeName = "enum('Pending','Approved','Rejected','Withdrawn','Superseded','Expired')")]
    public GuestLinkRequestStatus Status { get; set; }

    public DateTime CreatedAt { get; set; }
    public DateTime? DecidedAt { get; set; }

    /// <summary>
    /// The deciding player and the decision time are nullable, so a row can exist before anyone
    /// decides it.
    /// </summary>
    public int? DecidedById { get; set; }
    public PlayerModel? DecidedBy { get; set; }
}
