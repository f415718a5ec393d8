/*
 * Maps a token issued to a player to confirm a new email address, with its creation, expiry and
 * use times.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

[Table("EmailConfirmationTokens")]
public class EmailConfirmationTokenModel
{
    [Key]
    public int Id { get; set; }

    [MaxLength(255)]
    public string? Token { get; set; }

    [MaxLength(255)]
    public string? NewEmail { get; set; }

    public DateTime Expires { get; set; }

    public DateTime Created { get; set; }
    public DateTime? Used { get; set; }

    [NotMapped]
    public bool IsExpired => DateTime.UtcNow >= this.Expires;

    [NotMapped]
    public bool IsActive => this.Used == null && !this.IsExpired;

    // Navigation property
    [ForeignKey(nameof(Player))]
    public int PlayerId { get; set; }
    public PlayerModel? Player { get; set; }
}
