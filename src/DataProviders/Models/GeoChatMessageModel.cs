using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

// One chat message of the geo channel, with the sender's position. Content
// holds the raw text with `@name` tokens; Mentions holds the resolved
// references.
[Table("GeoChatMessages")]
public class GeoChatMessageModel
{
    [Key]
    public int Id { get; set; }

    public int SenderId { get; set; }
    public PlayerModel? Sender { get; set; }

    public DateTime SentAt { get; set; }
    /// <summary>
    /// Sender position in degrees, stored as sent; radius filtering against
    /// GeoChatReaderModel.RadiusKm depends on these values.
    /// </summary>
    public double Latitude { get; set; }
    public double Longitude { get; set; }

    /// <summary>
    /// Never null; an empty message stores an empty string.
    /// </summary>
    public string Content { get; set; } = string.Empty;

    public List<GeoChatMentionModel> Mentions { get; set; } = [];

    // Set the first time a viewer reads this message. NULL = unseen.
    public DateTime? SeenAt { get; set; }

    // Soft-delete (by the sender or a moderator); the row stays.
    // DeletedByDecisionId is set only when a moderation decision caused it.
    public DateTime? DeletedAt { get; set; }
    /// <summary>
    /// Null for deletions by the sender, so a non-null value separates moderator removals from
    /// self-deletions.
    /// </summary>
    public int? DeletedByDecisionId { get; set; }

    // Query-time projections: OpenReports = open reports on this message;
    // OpenReporters = distinct open reporters.
    [NotMapped] public int OpenReports { get; set; }
    /// <summary>
    /// NotMapped, so both stay zero unless the query fills them in.
    /// </summary>
    [NotMapped] public int OpenReporters { get; set; }
}
