/*
 * Maps one row of the StatsSnapshots table, which stores a statistics payload as JSON along with
 * its kind, range code and as-of time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

[Table("StatsSnapshots")]
public class StatsSnapshotModel
{
    [Key]
    public int Id { get; set; }

    [Required]
    [MaxLength(32)]
    public required string Kind { get; set; }

    [Required]
    [MaxLength(8)]
    public required string Range { get; set; }

    public DateTime AsOf { get; set; }

    [Required]
    [Column(TypeName = "json")]
    public required string Payload { get; set; }

    public DateTime UpdatedAt { get; set; }
}
