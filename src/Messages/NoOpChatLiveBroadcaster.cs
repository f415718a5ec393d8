/*
 * Satisfies the live broadcaster contract with methods that ignore their arguments and return the
 * shared completed task, so awaiting callers continue at once without any transport or error.
 */
using ALDENO.DataProviders.Models;

namespace ALDENO.Messages;

/// <summary>
/// The transport-free broadcaster: every event is accepted and delivered to
/// nobody.
/// </summary>
public sealed class NoOpChatLiveBroadcaster : IChatLiveBroadcaster
{
	/// <summary>
	/// The message is never read, so even a null argument passes without an exception.
	/// </summary>
	public Task PrivateMessageAsync(
		PrivateMessagesModel message,
		CancellationToken cancellationToken = default) => Task.CompletedTask;

	public Task PrivateReadAsync(
		int readerId,
		int authorId,
		int? upToId,
		CancellationToken cancellationToken = default) => Task.CompletedTask;

	public Task GeoChatMessageAsync(
		GeoChatMessageModel message,
		CancellationToken cancellationToken = default) => Task.CompletedTask;

	public Task GeoChatSeenAsync(
		int authorId,
		IReadOnlyCollection<int> messageIds,
		CancellationToken cancellationToken = default) => Task.CompletedTask;

	/// <summary>
	/// The token is ignored as well: an already cancelled token still yields a completed task, not
	/// a cancelled one.
	/// </summary>
	public Task GeoChatMessagesHiddenAsync(
		IReadOnlyCollection<int> messageIds,
		int? keepForAuthorId,
		CancellationToken cancellationToken = default) => Task.CompletedTask;

	public Task GeoChatBanAsync(
		int playerId,
		PlayerBan ban,
		CancellationToken cancellationToken = default) => Task.CompletedTask;
}
