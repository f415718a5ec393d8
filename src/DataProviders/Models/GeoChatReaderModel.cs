using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

// Per-player read/subscription state for the geo channel.
// LastReadMessageId is the viewer's read cursor.
[Table("GeoChatReaders")]
public class GeoChatReaderModel
{
    [Key]
    public int PlayerId { get; set; }
    public PlayerModel? Player { get; set; }

    /// <summary>
    /// Integer kilometres; radius of the area around the reader whose messages are shown.
    /// </summary>
    public int RadiusKm { get; set; }
    /// <summary>
    /// Messages with an Id above this cursor count as unread for this player.
    /// </summary>
    public int LastReadMessageId { get; set; }
    public DateTime UpdatedAt { get; set; }
}
