/*
 * Stores one tournament imported from an outside link, along with who imported it, who reverted
 * it, and the chat post that announced it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Helpers;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models
{
    [Table("ExternalTournaments")]
    public class ExternalTournamentModel
    {
        [Key]
        public int Id { get; set; }
        public string Link { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public DateTime OriginalDate { get; set; }
        public DateTime ImportDate { get; set; }
        public bool IsFinished { get; set; } = true;
        public int? ChatId { get; set; }
        public ChatModel? Chat { get; set; }
        public int? TelegramTopicId { get; set; }
        public int? TelegramMessageId { get; set; }
        /// <summary>
        /// This is null whenever Chat is not loaded, even if ChatId is set; otherwise it pairs
        /// Chat.TelegramChatId with the stored message and topic ids, either of which may be null.
        /// </summary>
        [NotMapped] public TelegramIds? TelegramIds => Chat == null ? null : new TelegramIds(Chat.TelegramChatId, TelegramMessageId, TelegramTopicId);
        /// <summary>
        /// This follows the same null rule as TelegramIds, and the link text comes from
        /// Helper.CreatePostLink.
        /// </summary>
        [NotMapped] public string? TelegramPostLink => Chat == null ? null : Helper.CreatePostLink(new TelegramIds(Chat.TelegramChatId, TelegramMessageId, TelegramTopicId));
        public int ImportedById { get; set; }
        public PlayerModel ImportedBy { get; set; }
        public int? RevertedById { get; set; }
        public PlayerModel? RevertedBy { get; set; }
    }
}
