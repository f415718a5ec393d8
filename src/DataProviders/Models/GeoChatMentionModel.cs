/*
 * Links a geo chat message to one player its text mentions; a message with several mentions has
 * several rows.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

// One resolved `@name` reference inside a GeoChatMessage.
[Table("GeoChatMentions")]
public class GeoChatMentionModel
{
    public int MessageId { get; set; }
    public GeoChatMessageModel? Message { get; set; }

    public int PlayerId { get; set; }
    public PlayerModel? Player { get; set; }
}
