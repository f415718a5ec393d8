using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders;

/// <summary>
/// Outcome of claiming an idempotency key, with the stored key row.
/// </summary>
public record IdempotencyClaim(IdempotencyClaimStatus Status, IdempotencyKeyModel Key);
