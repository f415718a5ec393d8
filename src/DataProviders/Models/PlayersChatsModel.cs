/*
 * A join row linking a player to a chat, with the day of the player's last activity there; the
 * date column keeps only the day and drops the time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using static System.Collections.Specialized.BitVector32;

namespace ALDENO.DataProviders.Models
{
    [Table("PlayersChats")]
    public class PlayersChatsModel
    {
        public int PlayersId { get; set; }
        public PlayerModel Player { get; set; }
        public int ChatsId { get; set; }
        public ChatModel Chat { get; set; }

        [Column(TypeName = "date")]
        public DateTime LastActivity { get; set; }
    }
}
