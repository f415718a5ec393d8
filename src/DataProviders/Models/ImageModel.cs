/*
 * Stores a player's image together with an optional Telegram file id and a name; the type column
 * allows only 'Avatar', and Updated defaults to the current UTC time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

[Table("Images")]
public class ImageModel
{
    [Key]
    [Required]
    public int Id { get; set; }

    [Column(TypeName = "enum('Avatar')")]
    public ImageType Type { get; set; }

    public int PlayerId { get; set; }

    public PlayerModel Player { get; set; }
    public string? TelegramFileId { get; set; }

    public string Name { get; set; } = string.Empty;
    public DateTime Updated { get; set; } = DateTime.UtcNow;
}
