/*
 * Entity for one waitlist row: it links a tournament to a player and records the player's hand
 * type, when they joined, the phone captured at that moment, and whether they came by invitation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

/// <summary>
/// Очередь ожидания турнира (EF Core).
/// </summary>
[Table("TournamentWaitlist")]
public class TournamentWaitlistEntryModel
{
    [Key]
    public int Id { get; set; }

    public int TournamentId { get; set; }

    public TournamentModel? Tournament { get; set; }

    public int PlayerId { get; set; }

    public PlayerModel? Player { get; set; }

    /// <summary>
    /// The column only allows 'Main' and 'Weak', so any other HandType value would need this column
    /// type changed.
    /// </summary>
    [Column(TypeName = "enum('Main','Weak')")]
    public HandType HandType { get; set; }

    public DateTime JoinedAt { get; set; }

    /// <summary>Телефон участника в момент записи в ожидание.</summary>
    [MaxLength(32)]
    public string? ContactPhone { get; set; }

    public bool ByInvitation { get; set; }
}
