using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

/// <summary>
/// Заявка на привязку пользователя к клубу.
/// Role — роль, которую пользователь просит за собой.
/// </summary>
[Table("VenueClaims")]
public class VenueClaimModel
{
    [Key]
    public int Id { get; set; }

    public int VenueId { get; set; }

    public VenueModel? Venue { get; set; }

    public int UserId { get; set; }

    public PlayerModel? User { get; set; }

    [Column(TypeName = "enum('Owner','Representative')")]
    public VenueClaimRole Role { get; set; }

    /// <summary>Контактные данные (телефон или @username), которые пользователь сообщил при подаче заявки.</summary>
    public string? Contact { get; set; }

    /// <summary>Код причины подачи заявки.</summary>
    public string? ReasonCode { get; set; }

    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// 'None' is allowed in the column although new claims start as Pending; the list must match
    /// the VenueClaimStatus member names.
    /// </summary>
    [Column(TypeName = "enum('None','Pending','Approved','Rejected')")]
    public VenueClaimStatus Status { get; set; } = VenueClaimStatus.Pending;

    /// <summary>
    /// Starts empty, not null, so notes can be added without a null check.
    /// </summary>
    public List<VenueClaimNoteModel> Notes { get; set; } = [];

    public string? UserMessage { get; set; }

    /// <summary>Кто одобрил или отклонил заявку.</summary>
    public int? ResolvedByUserId { get; set; }

    public PlayerModel? ResolvedByUser { get; set; }

    public DateTime? ResolvedAt { get; set; }
}

/// <summary>
/// Notes on a claim. Each note points to its claim through ClaimId and keeps its own author and
/// time.
/// </summary>
[Table("VenueClaimNotes")]
public class VenueClaimNoteModel
{
    [Key]
    public int Id { get; set; }

    public int ClaimId { get; set; }

    public VenueClaimModel? Claim { get; set; }

    public int AuthorId { get; set; }

    public PlayerModel? Author { get; set; }

    public string Text { get; set; } = "";

    public DateTime CreatedAt { get; set; }
}
