/*
 * Maps a TelegramTokens row linking a GUID token to a player, with its creation time; Player is
 * the navigation for PlayerId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models
{
    [Table("TelegramTokens")]
    public class TelegramTokenModel
    {
        [Key]
        public int Id { get; set; }
        public Guid Token { get; set; }
        public int PlayerId { get; set; }
        public DateTime Created { get; set; }
        // Навигационные свойства
        public PlayerModel Player { get; set; }
    }
}
