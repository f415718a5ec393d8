/*
 * Holds a token tied to a player that counts as active only until it is used or expires.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models
{
    [Table("LoginExchangeTokens")]
    public class LoginExchangeTokenModel
    {
        [Key]
        public int Id { get; set; }

        [MaxLength(255)]
        public string Token { get; set; }
        public DateTime Expires { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Used { get; set; }

        /// <summary>
        /// The check compares against UtcNow, so Expires must be stored in UTC; the token is
        /// already expired at the exact Expires instant.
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
