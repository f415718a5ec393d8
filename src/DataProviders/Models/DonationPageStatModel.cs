using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

// One row per calendar day: views and clicks on the donation page.
[Table("DonationPageStats")]
public class DonationPageStatModel
{
    /// <summary>
    /// A date-only column keyed per day; the time part should be dropped before lookup, or the same
    /// day yields separate keys.
    /// </summary>
    [Key]
    [Column(TypeName = "date")]
    public DateTime Date { get; set; }
    /// <summary>
    /// Plain int counters, incremented per view or click.
    /// </summary>
    public int Views { get; set; }
    public int Clicks { get; set; }
}
