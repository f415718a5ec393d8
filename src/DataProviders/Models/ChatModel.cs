/*
 * Maps a Telegram chat to the Chats table. It holds per-chat settings such as language, top limit
 * and interval, tracks the last message and its sender, and links to players and admins.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NetTopologySuite.Geometries;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

[Table("Chats")]
public class ChatModel
{
    [System.ComponentModel.DataAnnotations.Key]
    public int Id { get; set; }
    public long TelegramChatId { get; set; }
    /// <summary>
    /// New chats default to English, a top limit of 20 and a monthly interval unless these are set.
    /// </summary>
    public string LanguageCode { get; set; } = "en";
    public int TopLimit { get; set; } = 20;
    /// <summary>
    /// The column accepts only these names, so a new TopInterval member needs this type list
    /// extended too.
    /// </summary>
    [Column(TypeName="enum('Full','Daily','Weekly','Monthly','Yearly')")]
    public TopInterval TopInterval { get; set; } = TopInterval.Monthly;
    public int? DefaultTopicId { get; set; }
    public string? Name { get; set; }
    public string? ChatLink { get; set; }
    public int? LastMessageId { get; set; }
    /// <summary>
    /// LastMessagePlayerId pairs with the LastMessagePlayer navigation below, and both are nullable
    /// so a chat can have no recorded last message.
    /// </summary>
    public int? LastMessagePlayerId { get; set; }
    public DateTime UpdateDate { get; set; }
    public PlayerModel? LastMessagePlayer { get; set; }
    public IList<PlayerModel> Admins { get; set; } = new List<PlayerModel>();
    public IList<PlayersChatsModel> PlayersChats { get; set; } = new List<PlayersChatsModel>();
    public bool RemoveJoinMessages { get; set; }
    public bool IsInaccessible { get; set; }
    public Point? Location { get; set; }

    /// <summary>
    /// Joins the Telegram id, name and link, e.g. "-100123: Club (link)"; a null name or link
    /// prints as empty text.
    /// </summary>
    public override string ToString()
    {
        return $"{this.TelegramChatId}: {this.Name} ({this.ChatLink})";
    }
}
