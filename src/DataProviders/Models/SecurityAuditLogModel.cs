/*
 * Maps a SecurityAuditLog row: one security event for a player, with old and new values, client IP
 * address, user agent and creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models
{
    [Table("SecurityAuditLog")]
    public class SecurityAuditLogModel
    {
        [Key]
        public int Id { get; set; }
        public int PlayerId { get; set; }
        [ForeignKey("PlayerId")]
        public PlayerModel Player { get; set; }
        [Required]
        public SecurityAuditEvent Event { get; set; }
        [MaxLength(255)]
        public string OldValue { get; set; }
        [MaxLength(255)]
        public string NewValue { get; set; }
        /// <summary>
        /// 45 characters holds the longest textual IPv6 address, including one with an embedded
        /// IPv4 tail.
        /// </summary>
        [MaxLength(45)]
        public string IpAddress { get; set; }
        [MaxLength(512)]
        public string UserAgent { get; set; }
        [Required]
        public DateTime CreatedAt { get; set; }
    }
}
