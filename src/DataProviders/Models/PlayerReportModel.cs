using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

// A player's report about another player, closed by a moderation decision.
[Table("PlayerReports")]
public class PlayerReportModel
{
    [Key]
    public int Id { get; set; }

    public int ReporterId { get; set; }
    public int TargetPlayerId { get; set; }

    public ReportReason Reason { get; set; }

    public int? DecisionId { get; set; }
}
