/*
 * Reads and updates a player's email notification preferences, either by player id or by a signed
 * preference token. All player lookups exclude unpublished data, pictures and subscription. The
 * token paths accept a player only when the token matches that player's id and current email.
 * SetAsync and SetByTokenAsync both go through WriteAsync, which validates the whole request
 * before storing anything. Every read, and every successful write, returns the full topic list
 * that ReadAsync rebuilds from the stored email opt-outs.
 */
using System.Linq;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Notifications;
using ALDENO.Services.Abstractions;
using ALDENO.Types;

namespace ALDENO.Services;

internal class EmailPreferencesService : IEmailPreferencesService
{
	private IPlayerRepository _players;
	private INotificationPreferencesRepository _preferences;
	private EmailPreferenceTokens _tokens;

	public EmailPreferencesService(
		IPlayerRepository _players,
		INotificationPreferencesRepository _preferences,
		EmailPreferenceTokens _tokens)
	{
		this._players = _players;
		this._preferences = _preferences;
		this._tokens = _tokens;
	}

	public async Task<EmailPreferences?> GetAsync(int playerId, CancellationToken cancellationToken = default)
	{
		var player = await _players.GetPlayerAsync(
			playerId,
			includeUnpublished: false,
			loadPictures: false,
			loadSubscription: false,
			cancellationToken: cancellationToken);
		// A player the repository does not return yields null rather than an error result, whereas
		// SetAsync maps the same case to PlayerNotFound.
		return player == null ? null : await ReadAsync(player, cancellationToken);
	}

	public async Task<EmailPreferences?> GetByTokenAsync(string token, CancellationToken cancellationToken = default)
	{
		var player = await PlayerByTokenAsync(token, cancellationToken);
		return player == null ? null : await ReadAsync(player, cancellationToken);
	}

	public async Task<string?> GetLanguageByTokenAsync(string token, CancellationToken cancellationToken = default)
	{
		// Any token failure yields null, so callers cannot tell a bad token from a player without
		// a language code.
		return (await PlayerByTokenAsync(token, cancellationToken))?.LanguageCode;
	}

	public async Task<EmailPreferencesResult> SetAsync(
		int playerId,
		IReadOnlyDictionary<NotificationTopic, bool> enabled,
		CancellationToken cancellationToken = default)
	{
		var player = await _players.GetPlayerAsync(
			playerId,
			includeUnpublished: false,
			loadPictures: false,
			loadSubscription: false,
			cancellationToken: cancellationToken);
		return player == null
			? new EmailPreferencesResult(null, EmailPreferencesError.PlayerNotFound)
			: await WriteAsync(player, enabled, cancellationToken);
	}

	public async Task<EmailPreferencesResult> SetByTokenAsync(
		string token,
		IReadOnlyDictionary<NotificationTopic, bool> enabled,
		CancellationToken cancellationToken = default)
	{
		var player = await PlayerByTokenAsync(token, cancellationToken);
		return player == null
			? new EmailPreferencesResult(null, EmailPreferencesError.InvalidToken)
			: await WriteAsync(player, enabled, cancellationToken);
	}

	private async Task<ALDENO.DataProviders.Models.PlayerModel?> PlayerByTokenAsync(string token, CancellationToken cancellationToken)
	{
		// The cheap unsigned parse runs first, so a malformed token fails without a repository
		// call.
		if (!EmailPreferenceTokens.TryReadPlayerId(token, out var playerId))
		{
			return null;
		}

		var player = await _players.GetPlayerAsync(
			playerId,
			includeUnpublished: false,
			loadPictures: false,
			loadSubscription: false,
			cancellationToken: cancellationToken);
		// The embedded player id is readable but unproven; the signature, bound to
		// the player's current email, is what authenticates the request.
		return player != null && _tokens.Matches(token, player.Id, player.Email) ? player : null;
	}

	private async Task<EmailPreferencesResult> WriteAsync(
		ALDENO.DataProviders.Models.PlayerModel player,
		IReadOnlyDictionary<NotificationTopic, bool> enabled,
		CancellationToken cancellationToken)
	{
		// A key outside the enum, such as an integer cast to NotificationTopic, fails the whole
		// request before any other check or write.
		if (enabled.Keys.Any(topic => !Enum.IsDefined(topic)))
		{
			return new EmailPreferencesResult(null, EmailPreferencesError.UnknownTopic);
		}

		// A locked topic can never be switched off; the request is rejected outright
		// instead of being applied partially.
		if (enabled.Any(change => NotificationTopics.IsLocked(change.Key) && !change.Value))
		{
			return new EmailPreferencesResult(null, EmailPreferencesError.LockedTopic);
		}

		// Locked topics that got past the previous check can only be set to true, and they are
		// always reported enabled anyway, so they are dropped. For example, {locked: true, other:
		// false} stores only {other: false}.
		var changes = enabled
			.Where(change => !NotificationTopics.IsLocked(change.Key))
			.ToDictionary(change => change.Key, change => change.Value);
		// When nothing remains, because the input was empty or held only locked topics, the store
		// is skipped and the current state is still returned.
		if (changes.Count > 0)
		{
			await _preferences.SetEnabledAsync(player.Id, NotificationChannel.Email, changes, cancellationToken);
		}
		return new EmailPreferencesResult(await ReadAsync(player, cancellationToken), null);
	}

	private async Task<EmailPreferences> ReadAsync(ALDENO.DataProviders.Models.PlayerModel player, CancellationToken cancellationToken)
	{
		var optOuts = await _preferences.GetOptOutsAsync(player.Id, NotificationChannel.Email, cancellationToken);
		var topics = new List<EmailTopicState>();
		topics.AddRange(Enum.GetValues<NotificationTopic>().Select(topic =>
		{
			var locked = NotificationTopics.IsLocked(topic);
			// A topic counts as enabled unless it is in the opt-out set, and a locked topic
			// reports enabled even if an opt-out for it is stored.
			return new EmailTopicState(topic, locked || !optOuts.Contains(topic), locked, NotificationTopics.HasEmails(topic));
		}));
		return new EmailPreferences(player.Email, player.IsEmailVerified, player.LanguageCode, topics);
	}
}
