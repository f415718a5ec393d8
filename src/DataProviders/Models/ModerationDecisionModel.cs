/*
 * Maps one moderation log row. It records who acted on whom, the action, the reason, the optional
 * end time, the purge scope and the source. It also holds who reverted the decision and the
 * reports it was based on. Action, Reason, Purge and Source use database enum columns that list
 * their allowed values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

// An action a moderator took against a player. RevertedAt / RevertedById
// mark a decision as undone - the row stays in the log.
[Table("ModerationDecisions")]
public class ModerationDecisionModel
{
    [Key]
    public int Id { get; set; }

    public int TargetPlayerId { get; set; }
    public PlayerModel? Target { get; set; }

    public int ModeratorId { get; set; }
    public PlayerModel? Moderator { get; set; }

    /// <summary>
    /// Unban is one of the actions, so lifting a ban is logged as a decision too.
    /// </summary>
    [Column(TypeName = "enum('None','DeleteMessages','BanChat','BanAll','Unban')")]
    public ModerationAction Action { get; set; }

    /// <summary>
    /// Nullable here, whereas a PlayerBanModel row always carries a reason.
    /// </summary>
    [Column(TypeName = "enum('Spam','Rude','Threat','Other')")]
    public ReportReason? Reason { get; set; }

    public string? Comment { get; set; }
    public DateTime? Until { get; set; }

    [Column(TypeName = "enum('None','Message','Reported','All')")]
    public ModerationPurge Purge { get; set; }

    public int? MessageId { get; set; }
    public int DeletedMessages { get; set; }

    [Column(TypeName = "enum('Admin','Chat','Telegram')")]
    public DecisionSource Source { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime? RevertedAt { get; set; }
    public int? RevertedById { get; set; }
    public PlayerModel? RevertedBy { get; set; }

    // All reports this decision was taken on.
    public List<PlayerReportModel> Reports { get; set; } = [];
}
