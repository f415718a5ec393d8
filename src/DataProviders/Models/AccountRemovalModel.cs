/*
 * Maps one AccountRemovals row: an email to remove, an optional reason, when the request was
 * created and, once done, when it completed.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

[Table("AccountRemovals")]
public class AccountRemovalModel
{
    [Key]
    public int Id { get; set; }
    [Required, MaxLength(255)]
    public required string Email { get; set; }
    public string? Reason { get; set; }
    [Required]
    public DateTime Created { get; set; }
    public DateTime? Completed { get; set; }
}
