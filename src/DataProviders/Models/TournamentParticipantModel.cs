using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models
{
    /// <summary>
    /// Participants are soft-deleted through RemovedAt. IsActive is not mapped and cannot be
    /// translated into a database query, so queries must filter on RemovedAt == null instead.
    /// </summary>
    [Table("TournamentParticipants")]
    public class TournamentParticipantModel
    {
        [Key]
        public int Id { get; set; }

        public int       TournamentId { get; set; }
        public TournamentModel Tournament { get; set; }

        public int      PlayerId { get; set; }
        public PlayerModel Player { get; set; }

        /// <summary>
        /// Stored per participant row.
        /// </summary>
        public HandType HandType { get; set; }

        /// <summary>The seed number assigned before the draw.</summary>
        public int? SeedNumber { get; set; }

        /// <summary>Player's rating used for seeding.  Null when unrated.</summary>
        public int? SeedRating { get; set; }

        /// <summary>Organiser has confirmed this participant.</summary>
        public bool Confirmed { get; set; } = false;

        /// <summary>Whether this participant has paid the entry fee.</summary>
        public bool Paid { get; set; } = false;

        /// <summary>
        /// Nullable, so a missing delta is distinct from a change of 0.
        /// </summary>
        public int?     RatingDelta { get; set; }
        
        /// <summary>Final placement of the participant.</summary>
        public int?     Placement  { get; set; }

        /// <summary>When the participant registered.</summary>
        public DateTime RegisteredAt { get; set; }

        /// <summary>Soft-delete timestamp. null = active participant.</summary>
        public DateTime? RemovedAt { get; set; }

        /// <summary>True if this participant has not been soft-removed.  Computed property.</summary>
        [NotMapped]
        public bool IsActive => RemovedAt == null;
    }
}
