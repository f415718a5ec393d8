/*
 * Maps one logged exception: its message, optional stack trace and device details, app and version
 * strings, extra key-value data and an optional link to the player.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

[Table("ExceptionLog")]
public class ExceptionLogModel
{
    [Key]
    public int Id { get; set; }

    public int? PlayerId { get; set; }
    [ForeignKey(nameof(PlayerId))]
    public PlayerModel? Player { get; set; }

    [Required]
    public required string Message { get; set; }

    public string? StackTrace { get; set; }

    [MaxLength(512)]
    public string? DeviceInfo { get; set; }

    [Required, MaxLength(20)]
    public required string AppVersion { get; set; }

    [Required, MaxLength(20)]
    public required string Version { get; set; }

    public Dictionary<string, object>? AdditionalInfo { get; set; }

    [Required]
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
