/*
 * Named store of JSON values: each row pairs a unique name of up to 100 characters with a value
 * and its update time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

[Table("KeyValueStore")]
public class KeyValueEntryModel
{
    [Key]
    [MaxLength(100)]
    public required string Name { get; set; }

    /// <summary>
    /// The column type is json, so Value must be valid JSON text.
    /// </summary>
    [Column(TypeName = "json")]
    public required string Value { get; set; }

    public DateTime UpdatedAt { get; set; }
}
