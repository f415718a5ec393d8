/*
 * Maps a message sent for a player in a Telegram chat, optionally in a topic, with its creation
 * time and the games linked to it through join rows.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

[Table("ConfirmationMessages")]
public class ConfirmationMessageModel
{
    [System.ComponentModel.DataAnnotations.Key]
    public int Id { get; set; }
    public int PlayerId { get; set; }
    public long TelegramChatId { get; set; }
    public int MessageId { get; set; }
    public int? TopicId { get; set; }
    public DateTime CreatedAt { get; set; }
    public PlayerModel? Player { get; set; }
    public List<ConfirmationMessageGameModel> Games { get; set; } = [];
}
