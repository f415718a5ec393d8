/*
 * Entity linking a player to a club as its representative, holding that representative's
 * permission set and when the link was created.
 */
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

[Table("VenueRepresentatives")]
public class VenueRepresentativeModel
{
    /// <summary>Клуб представителя.</summary>
    public int VenueId { get; set; }

    public VenueModel? Venue { get; set; }

    /// <summary>Пользователь-представитель.</summary>
    public int PlayerId { get; set; }

    public PlayerModel? Player { get; set; }

    public VenueRepresentativePermissions Permissions { get; set; }

    public DateTime CreatedAt { get; set; }
}
