using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using NetTopologySuite.Geometries;

namespace ALDENO.DataProviders.Models;

/// <summary>
/// A place where tournaments are held; tournaments show its name and address.
/// </summary>
[Table("Venues")]
public class VenueModel
{
    [Key]
    public int Id { get; set; }
    [MaxLength(255)]
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// The address text shown before the tournament's own free-text place.
    /// </summary>
    public string? Place { get; set; }
    /// <summary>
    /// IANA time zone id of the venue, null when unknown.
    /// </summary>
    [MaxLength(64)]
    public string? TimeZone { get; set; }
    public Point? Location { get; set; }
}
