using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

/// <summary>
/// Журнал изменений клуба: действие (создание, правка, смена владельца, привязка/отвязка чата,
/// приглашение/удаление/смена прав представителя), его статус, инициатор, проверяющий
/// и набор изменённых полей со старым/новым значением.
/// </summary>
[Table("VenuesHistory")]
public class VenueHistoryModel
{
    [Key]
    public int Id { get; set; }

    public int VenueId { get; set; }

    public VenueModel? Venue { get; set; }

    /// <summary>
    /// Every VenueHistoryKind member must appear in this list, or the value cannot be stored in the
    /// column.
    /// </summary>
    [Column(TypeName = "enum('Create','Edit','ChatLink','ChatUnlink','OwnerChanged','RepresentativeAdded','RepresentativeRemoved','RepresentativePermissionsChanged')")]
    public VenueHistoryKind Kind { get; set; }

    [Column(TypeName = "enum('Pending','Applied','Rejected','Withdrawn')")]
    public VenueHistoryStatus Status { get; set; }

    /// <summary>Участник, затронутый действием (новый владелец, приглашённый/исключённый/изменённый представитель).</summary>
    public int? SubjectUserId { get; set; }

    public PlayerModel? SubjectUser { get; set; }

    /// <summary>Заявка, по которой создана эта запись; null для действий без заявки.</summary>
    public int? ClaimId { get; set; }

    public VenueClaimModel? Claim { get; set; }

    /// <summary>
    /// Required, unlike the reviewer fields, because every record has a proposer while review may
    /// not have happened.
    /// </summary>
    public int ProposedByUserId { get; set; }

    public PlayerModel? ProposedByUser { get; set; }

    /// <summary>Отношение предложителя к клубу на момент действия.</summary>
    [Column(TypeName = "enum('User','Representative','Owner')")]
    public VenueHistoryRelation ProposerRelation { get; set; }

    /// <summary>Глобальная роль предложителя на момент действия; null — без особой роли.</summary>
    [Column(TypeName = "enum('Admin','VenueModerator')")]
    public VenueGlobalRole? ProposerGlobalRole { get; set; }

    public DateTime ProposedAt { get; set; }

    public int? ReviewedByUserId { get; set; }

    public PlayerModel? ReviewedByUser { get; set; }

    /// <summary>Отношение проверяющего к клубу на момент действия.</summary>
    [Column(TypeName = "enum('User','Representative','Owner')")]
    public VenueHistoryRelation? ReviewerRelation { get; set; }

    /// <summary>Глобальная роль проверяющего на момент действия (null, если без особой роли).</summary>
    [Column(TypeName = "enum('Admin','VenueModerator')")]
    public VenueGlobalRole? ReviewerGlobalRole { get; set; }

    /// <summary>
    /// Nullable because a record can exist without a review; the allowed paths must match
    /// VenueHistoryDecisionPath.
    /// </summary>
    [Column(TypeName = "enum('Direct','Venue','Moderation','ModeratorOverride')")]
    public VenueHistoryDecisionPath? DecisionPath { get; set; }

    public DateTime? ReviewedAt { get; set; }

    public string? ReviewComment { get; set; }

    /// <summary>
    /// Starts empty, so actions that change no fields simply have no rows here.
    /// </summary>
    public List<VenueHistoryFieldModel> Fields { get; set; } = [];
}

/// <summary>Одно изменённое поле записи <see cref="VenueHistoryModel"/>: старое и новое значения в виде строк.</summary>
[Table("VenuesHistoryFields")]
public class VenueHistoryFieldModel
{
    [Key]
    public int Id { get; set; }

    public int HistoryId { get; set; }

    public VenueHistoryModel? History { get; set; }

    /// <summary>
    /// Values are kept as text in both columns, so any type must be converted to a string before it
    /// is logged.
    /// </summary>
    public string Field { get; set; } = "";

    public string? OldValue { get; set; }

    public string? NewValue { get; set; }
}
