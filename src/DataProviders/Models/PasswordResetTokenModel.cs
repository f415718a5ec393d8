/*
 * Holds a password reset token for a player; it stays active only while Used is null and the
 * current UTC time is before Expires.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Models
{
    [Table("PasswordResetTokens")]
    public class PasswordResetTokenModel
    {
        [Key]
        public int Id { get; set; }

        [MaxLength(255)]
        public string Token { get; set; }
        public DateTime Expires { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Used { get; set; }

        /// <summary>
        /// Expires is compared with DateTime.UtcNow, so a local time stored here would shift the
        /// window by the local offset.
        /// </summary>
        [NotMapped]
        public bool IsExpired => DateTime.UtcNow >= Expires;
        [NotMapped]
        public bool IsActive => Used == null && !IsExpired;

        [ForeignKey("Player")]
        public int PlayerId { get; set; }
        public PlayerModel Player { get; set; }
    }
}
