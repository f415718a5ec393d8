namespace ALDENO.Services.Abstractions;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Email sends for account removal, password reset, address confirmation, address change,
/// tournament invitation and tournament registration. Every method except the account-removal one
/// takes a languageCode and an optional cancellation token.
/// </summary>
public interface IEmailService
{
	Task InformAccountRemovalRequestAsync(
		string email,
		string reason);

	Task SendPasswordResetAsync(
		string email,
		string resetLink,
		string languageCode,
		CancellationToken cancellationToken = default);

	Task SendEmailConfirmationAsync(
		string email,
		string confirmLink,
		string languageCode,
		CancellationToken cancellationToken = default);

	Task SendEmailChangeConfirmationAsync(
		string newEmail,
		string confirmLink,
		string languageCode,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// The invitation carries a confirmLink, while SendTournamentRegisteredAsync carries a
	/// tournamentPageUrl; both also take the tournament name.
	/// </summary>
	Task SendTournamentInvitedAsync(
		string email,
		string confirmLink,
		string tournamentName,
		string languageCode,
		CancellationToken cancellationToken = default);

	Task SendTournamentRegisteredAsync(
		string email,
		string tournamentPageUrl,
		string tournamentName,
		string languageCode,
		CancellationToken cancellationToken = default);
}
