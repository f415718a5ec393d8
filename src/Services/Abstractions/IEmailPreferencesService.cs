using ALDENO.Types;

namespace ALDENO.Services.Abstractions;

/// <summary>
/// Email-notification preferences, readable and writable either for an
/// authenticated player or through the unsubscribe token.
/// </summary>
public interface IEmailPreferencesService
{
	/// <summary>
	/// Reads by player id for an authenticated session.
	/// </summary>
	Task<EmailPreferences> GetAsync(int playerId, CancellationToken cancellationToken = default);

	/// <summary>
	/// The token path lets an unsubscribe link work without signing in.
	/// </summary>
	Task<EmailPreferences> GetByTokenAsync(string token, CancellationToken cancellationToken = default);

	/// <summary>
	/// Gives the language tied to the token so an unsubscribe page can render before preferences
	/// are read.
	/// </summary>
	Task<string> GetLanguageByTokenAsync(string token, CancellationToken cancellationToken = default);

	/// <summary>
	/// Only topics present in the dictionary are written; the result reports the stored state.
	/// </summary>
	Task<EmailPreferencesResult> SetAsync(
		int playerId,
		IReadOnlyDictionary<NotificationTopic, bool> enabled,
		CancellationToken cancellationToken = default);

	Task<EmailPreferencesResult> SetByTokenAsync(
		string token,
		IReadOnlyDictionary<NotificationTopic, bool> enabled,
		CancellationToken cancellationToken = default);
}
