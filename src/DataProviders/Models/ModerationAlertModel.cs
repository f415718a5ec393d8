using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

// One Telegram message a moderator received for one report case (target
// player); TelegramChatId / TelegramMessageId locate it. DecisionId names
// the decision that closed the case.
[Table("ModerationAlerts")]
public class ModerationAlertModel
{
    [Key]
    public int Id { get; set; }

    public int ModeratorId { get; set; }
    public int TargetPlayerId { get; set; }

    /// <summary>
    /// A Telegram chat id can exceed int range, hence long.
    /// </summary>
    public long TelegramChatId { get; set; }
    public int TelegramMessageId { get; set; }

    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    /// <summary>
    /// Null while the case is still open.
    /// </summary>
    public int? DecisionId { get; set; }
}
