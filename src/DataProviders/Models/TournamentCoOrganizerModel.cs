/*
 * Maps a TournamentCoOrganizers row giving one player co-organizer standing on one tournament.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models
{
    [Table("TournamentCoOrganizers")]
    public class TournamentCoOrganizerModel
    {
        [Key]
        public int Id { get; set; }
        public int TournamentId { get; set; }
        public TournamentModel Tournament { get; set; }
        public int PlayerId { get; set; }
        public PlayerModel Player { get; set; }
        /// <summary>
        /// Stored per row, so finishing rights can differ between co-organizers of the same
        /// tournament.
        /// </summary>
        public bool CanFinish { get; set; }
        public DateTime AddedAt { get; set; }
    }
}
