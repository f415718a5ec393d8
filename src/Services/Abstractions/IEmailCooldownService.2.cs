namespace ALDENO.Services.Abstractions;

/// <summary>
/// TryConsume answers with a bool for one purpose and recipient pair.
/// </summary>
public interface IEmailCooldownService
{
	bool TryConsume(EmailPurpose purpose, string recipient);
}
