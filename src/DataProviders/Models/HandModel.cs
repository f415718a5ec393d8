/*
 * Holds one rating profile of a player, either a Main or a Weak hand, with its own rating, game
 * count, qualification points and import history. Most player details are passed through from
 * Player.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Extensions;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models
{
    [Table("Hands")]
    public class HandModel
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// New hands start at rating 1000 unless a value is set.
        /// </summary>
        public int Rating { get; set; } = 1000;
        public int PlayerId { get; set; }
        /// <summary>
        /// The column is a database enum limited to 'Main' and 'Weak', so any saved HandType must
        /// map to one of those names.
        /// </summary>
        [Column(TypeName = "enum('Main','Weak')")]
        public HandType HandType { get; set; }
        public int Games { get; set; }
        public int QualificationPoints { get; set; }
        public bool IsRated { get; set; }
        public bool IsInactiveNotificationSent { get; set; }
        public string? Comment { get; set; }

        /// <summary>
        /// Import history of this hand
        /// </summary>
        public ImportModel Import { get; set; }
        [NotMapped] public string Name => Player.GetDisplayName();
        /// <summary>
        /// Player starts as a fresh PlayerModel, so it is not null on a hand built in code. The
        /// pass-through properties then read that blank player's values until a real one is
        /// assigned or loaded.
        /// </summary>
        public PlayerModel Player { get; set; } = new PlayerModel();
        [NotMapped] public IList<ImageModel> Images => Player.Images;
        [NotMapped] public long? TelegramUserId => Player.TelegramUserId;
        [NotMapped] public string? TelegramUsername => Player.TelegramUsername;
        [NotMapped] public string LanguageCode => Player.LanguageCode;
        [NotMapped] public bool IsPMAllowed => Player.IsPMAllowed;
        [NotMapped] public DateTime? LastTokenDate => Player.LastTokenDate;
        [NotMapped] public bool IsExternal => Player.IsExternal;
        [NotMapped] public bool IsExternalOrGuest => Player.IsExternalOrGuest;
        public int? ExternalTournamentsCount { get; set; }

        override public string ToString()
        {
            return $"{Name} (id: {Id}, {HandType}, rating: {Rating})";
        }
    }
}
