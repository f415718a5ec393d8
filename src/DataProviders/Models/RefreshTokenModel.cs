/*
 * Stores a refresh token for a player. Revoking it or passing Expires makes it inactive, and
 * ReplacedByTokenId links to the token issued in its place, so tokens can form a chain.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

[Table("RefreshTokens")]
public class RefreshTokenModel
{
    [Key]
    public int Id { get; set; }
    public string Token { get; set; }
    public DateTime Expires { get; set; }
    [NotMapped] public bool IsExpired => DateTime.UtcNow >= Expires;
    public DateTime Created { get; set; }
    public DateTime? Revoked { get; set; }
    public int? ReplacedByTokenId { get; set; }

    [NotMapped] public bool IsActive => Revoked == null && !IsExpired;

    [ForeignKey("Player")]
    public int PlayerId { get; set; }
    public PlayerModel Player { get; set; }

    /// <summary>
    /// In this self-reference the foreign key names ReplacedByTokenId explicitly, so the nullable
    /// id makes the link optional.
    /// </summary>
    [ForeignKey("ReplacedByTokenId")]
    public RefreshTokenModel ReplacedByToken { get; set; }
}
