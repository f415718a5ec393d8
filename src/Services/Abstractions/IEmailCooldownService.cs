/*
 * Declares one check, keyed by email purpose and address, returning success.
 */
namespace ALDENO.Services.Abstractions;
public interface IEmailCooldownService
{
    bool TryConsume(EmailPurpose purpose, string email);
}
