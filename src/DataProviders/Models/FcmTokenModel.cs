/*
 * Stores one push notification token per row for a player, with its platform, its creation time
 * and whether it is flagged inactive.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.PushNotifications;

namespace ALDENO.DataProviders.Models
{
    [Table("FcmTokens")]
    public class FcmTokenModel
    {
        [Key]
        public int Id { get; set; }
        public string Token { get; set; }
        public DateTime Created { get; set; }
        public bool IsInactive { get; set; }
        public FcmPlatform Platform { get; set; }
        public PlayerModel Player { get; set; }
    }
}
