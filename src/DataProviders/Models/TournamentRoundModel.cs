using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models
{
    /// <summary>
    /// Stores per-round metadata for a tournament, currently just the score-submission deadline.
    /// </summary>
    [Table("TournamentRounds")]
    public class TournamentRoundModel
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// A round matches its games by number, not by key: a match belongs to the round whose
        /// RoundNumber equals its Round within the same TournamentId, and matches with a null Round
        /// belong to none.
        /// </summary>
        public int TournamentId { get; set; }
        public TournamentModel Tournament { get; set; }

        /// <summary>Round number — matches TournamentMatchModel.Round.</summary>
        public int RoundNumber { get; set; }

        /// <summary>Score-submission cutoff. Null means no deadline.</summary>
        public DateTime? Deadline { get; set; }
    }
}
