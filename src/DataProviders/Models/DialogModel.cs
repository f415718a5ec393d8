/*
 * Maps the stored state of a dialog in a Telegram chat, topic or message. It keeps the
 * ICommandClass text in a blob column, the CommandType string and whether the dialog is completed.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

[Table("Dialogs")]
public class DialogModel
{
    [System.ComponentModel.DataAnnotations.Key]
    public int Id { get; set; }
    public long TelegramChatId { get; set; }
    public int? TelegramTopicId { get; set; }
    public int? TelegramMessageId { get; set; }
    public int? EphemeralMessageId { get; set; }
    public long? ReceiverUserId { get; set; }
    public int? PlayerId { get; set; }
    [Column(TypeName="blob")]
    public string ICommandClass { get; set; } = string.Empty;
    public string CommandType { get; set; } = string.Empty;
    public bool IsCompleted { get; set; }
    public DateTime UpdateDate { get; set; }
    public PlayerModel? Player { get; set; }
}
