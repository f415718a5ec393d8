namespace ALDENO.Services.Abstractions;

/// <summary>
/// Email kinds passed to IEmailCooldownService.TryConsume; Registration is zero, the default value.
/// </summary>
public enum EmailPurpose
{
	Registration,
	EmailChange,
	PasswordReset,
	AccountRemoval,
	TournamentInvited,
	TournamentRegistered
}
