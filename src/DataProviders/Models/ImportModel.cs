/*
 * Records one rating import for a hand: the external rating system and profile link, the external
 * rating, and the hand's rating and game count before and after the import.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection.PortableExecutable;
using System.Text.Json.Serialization;

namespace ALDENO.DataProviders.Models
{
    [Table("Imports")]
    public class ImportModel
    {
        [Key]
        [Required]
        public int Id { get; set; }
        public int HandId { get; set; }
        public DateTime Date { get; set; }
        [MaxLength(10)]
        public string RatingSystem { get; set; } = string.Empty;
        public string ProfileLink { get; set; } = string.Empty;
        public int OldRating { get; set; }
        public int NewRating { get; set; }
        public int OldGames { get; set; }
        public int NewGames { get; set; }
        public int ExternalRating { get; set; }
        public int? ImportedById { get; set; }

        /// <summary>
        /// Excluded from JSON, so serializing an import does not follow back into its hand, which
        /// itself points to Import.
        /// </summary>
        [JsonIgnore]
        public HandModel Hand { get; set; } = null!;
        public PlayerModel? ImportedBy { get; set; }
    }
}
