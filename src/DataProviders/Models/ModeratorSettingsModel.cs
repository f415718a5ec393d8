/*
 * Settings row keyed by the moderator's player id, so each moderator has at most one row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

// Per-moderator notification preferences.
[Table("ModeratorSettings")]
public class ModeratorSettingsModel
{
    [Key]
    public int PlayerId { get; set; }
    public PlayerModel? Player { get; set; }

    /// <summary>
    /// Turns Telegram notifications on or off for this moderator.
    /// </summary>
    public bool TelegramNotify { get; set; }

    public DateTime UpdatedAt { get; set; }
}
