using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace ALDENO.DataProviders.Models;

// Public donation feed entry. Soft-deleted rows are kept, with DeletedAt +
// DeletedById recording who marked the entry as no longer visible.
[Table("Donations")]
public class DonationModel
{
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Amount is stored as decimal(10, 2), so at most eight integer digits and two decimals, e.g.
    /// 12345678.99.
    /// </summary>
    public DateTime ReceivedAt { get; set; }

    [Column(TypeName = "decimal(10, 2)")]
    public decimal Amount { get; set; }

    [MaxLength(255)]
    public string? Note { get; set; }
    
    /// <summary>
    /// Nullable, so an entry can exist without a recorded creator.
    /// </summary>
    public int? CreatedById { get; set; }
    
    [ForeignKey("CreatedById")]
    public PlayerModel? CreatedBy { get; set; }
    
    /// <summary>
    /// A row counts as deleted once DeletedAt is set; readers of the visible feed have to filter on
    /// it.
    /// </summary>
    public DateTime? DeletedAt { get; set; }
    public int? DeletedById { get; set; }
    
    [ForeignKey("DeletedById")]
    public PlayerModel? DeletedBy { get; set; }
}

// One row per (year, month) — the donation expenses for that month.
// FixedAt is the moment the month was stamped.
[Table("DonationMonths")]
[PrimaryKey(nameof(Year), nameof(Month))]
public class DonationMonthModel
{
    /// <summary>
    /// Year and Month together form the key, so a second stamp for the same month has to update
    /// this row.
    /// </summary>
    public int Year { get; set; }
    public int Month { get; set; }

    /// <summary>
    /// Same decimal(10, 2) precision as DonationModel.Amount, so the sums of both line up.
    /// </summary>
    [Column(TypeName = "decimal(10, 2)")]
    public decimal Expenses { get; set; }
    
    public DateTime FixedAt { get; set; }
}
