/*
 * Maps a TournamentParticipationTokens row: a string token issued to one tournament participant,
 * with creation, expiry and use times from which unmapped properties derive its state on each
 * read.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models
{
    [Table("TournamentParticipationTokens")]
    public class TournamentParticipationTokenModel
    {
        [Key]
        public int Id { get; set; }

        [MaxLength(255)]
        public string Token { get; set; }

        /// <summary>
        /// IsExpired compares with DateTime.UtcNow using &gt;=, so Expires is read as UTC and the
        /// token counts as expired at that exact instant.
        /// </summary>
        public DateTime Expires { get; set; }

        public DateTime Created { get; set; }
        /// <summary>
        /// Null until used; any value makes IsActive false.
        /// </summary>
        public DateTime? Used { get; set; }

        /// <summary>True when <see cref="Expires"/> is in the past.</summary>
        [NotMapped]
        public bool IsExpired => DateTime.UtcNow >= Expires;

        /// <summary>True when the token has not been used and has not expired.</summary>
        [NotMapped]
        public bool IsActive => Used == null && !IsExpired;
        
        [ForeignKey("Player")]
        public int PlayerId { get; set; }
        public PlayerModel Player { get; set; }

        [ForeignKey("Tournament")]
        public int TournamentId { get; set; }
        public TournamentModel Tournament { get; set; }

        [ForeignKey("Participant")]
        public int ParticipantId { get; set; }
        public TournamentParticipantModel Participant { get; set; }
    }
}
