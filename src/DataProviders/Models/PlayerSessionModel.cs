/*
 * Stores a login session for a player with its token, client description and IP address. A session
 * is active until it is revoked or expires, and it can point to the session that replaced it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models
{
    [Table("PlayerSessions")]
    public class PlayerSessionModel
    {
        [Key]
        public int Id { get; set; }

        [MaxLength(256)]
        public string Token { get; set; }
        public DateTime Expires { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Revoked { get; set; }
        public int? ReplacedBySessionId { get; set; }

        [MaxLength(512)]
        public string ClientInfo { get; set; }

        /// <summary>
        /// 45 characters fits the longest text form of an IPv6 address, including one with an
        /// embedded IPv4 part.
        /// </summary>
        [MaxLength(45)]
        public string IpAddress { get; set; }

        [NotMapped]
        public bool IsExpired => DateTime.UtcNow >= Expires;
        [NotMapped]
        public bool IsActive => Revoked == null && !IsExpired;

        [ForeignKey("Player")]
        public int PlayerId { get; set; }
        public PlayerModel Player { get; set; }

        [ForeignKey("ReplacedBySessionId")]
        public PlayerSessionModel ReplacedBySession { get; set; }
    }
}
