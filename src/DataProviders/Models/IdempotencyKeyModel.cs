using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

// One idempotent-request record: claimed before the action runs, completed
// after it. The stored response lets a replay return the same bytes.
[Table("IdempotencyKeys")]
public class IdempotencyKeyModel
{
    [Key]
    public long Id { get; set; }

    public int PlayerId { get; set; }

    /// <summary>
    /// KeyHash and RequestHash are fixed 32-byte hashes; a same-key request with a different
    /// RequestHash is not a replay of the same request.
    /// </summary>
    [Column(TypeName = "binary(32)")]
    public byte[] KeyHash { get; set; }

    [Column(TypeName = "binary(32)")]
    public byte[] RequestHash { get; set; }

    /// <summary>
    /// LockToken and LockedAt mark the claim, so a completion can be matched to the run that
    /// claimed it.
    /// </summary>
    public long LockToken { get; set; }
    public DateTime LockedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Null until the action completes; a null status marks a claimed but unfinished request.
    /// </summary>
    public int? StatusCode { get; set; }

    [MaxLength(255)]
    public string? ContentType { get; set; }

    // Set only when the original response carried a Location header.
    [MaxLength(1024)]
    public string? Location { get; set; }

    [Column(TypeName = "mediumblob")]
    public byte[]? ResponseBody { get; set; }
}
