using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

// One ban episode of a player. Lifting stamps LiftedAt and keeps the row
// for the history.
[Table("PlayerBans")]
public class PlayerBanModel
{
    [Key]
    public int Id { get; set; }

    public int PlayerId { get; set; }
    public PlayerModel? Player { get; set; }

    /// <summary>
    /// Scope Chat or All; the enum strings must match BanScope names.
    /// </summary>
    [Column(TypeName = "enum('Chat','All')")]
    public BanScope Scope { get; set; }

    [Column(TypeName = "enum('Spam','Rude','Threat','Other')")]
    public ReportReason Reason { get; set; }

    public string? Comment { get; set; }
    /// <summary>
    /// Until is compared strictly: a ban with Until equal to now is already inactive.
    /// </summary>
    public DateTime? Until { get; set; }

    public DateTime CreatedAt { get; set; }
    public int CreatedById { get; set; }
    public PlayerModel? CreatedBy { get; set; }

    /// <summary>
    /// Every ban comes from a decision; LiftedDecisionId names the decision that lifted it.
    /// </summary>
    public int DecisionId { get; set; }
    public ModerationDecisionModel? Decision { get; set; }

    public DateTime? LiftedAt { get; set; }
    public int? LiftedById { get; set; }
    public int? LiftedDecisionId { get; set; }

    // A ban without Until lasts until lifted; with Until it ends by itself.
    public bool IsActive(DateTime now) => LiftedAt == null && (Until == null || Until > now);
}
