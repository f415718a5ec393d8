using System.Collections.Concurrent;

namespace ALDENO.Messages;

/// <summary>
/// The per-sender ceiling of the geo-chat: at most 20 messages per sliding
/// hour, at least <see cref="GeoChatRules.MinInterval"/> apart, and no
/// repetition of the sender's last own message. Kept in memory — a restart
/// resets the counters and is acceptable for spam protection. A modified
/// client cannot outrun it, because the ceiling sits on the server.
/// </summary>
public sealed class GeoChatThrottle : IGeoChatThrottle
{
	private readonly TimeProvider _timeProvider;
	private readonly ConcurrentDictionary<int, Sender> _senders = new();

	public GeoChatThrottle(TimeProvider _timeProvider)
	{
		this._timeProvider = _timeProvider;
	}

	/// <summary>
	/// Check only reads the state and never counts the message. The caller has to call Record once
	/// the message is accepted, or the limits never fill up.
	/// </summary>
	public GeoChatThrottleVerdict Check(int playerId, string content)
	{
		var now = _timeProvider.GetUtcNow();
		var sender = _senders.GetOrAdd(playerId, _ => new Sender());
		lock (sender)
		{
			Expire(sender, now);
			if (sender.Sent.Count >= 20)
				return GeoChatThrottleVerdict.TooFrequent;
			// Timestamps are enqueued in send order, so the last entry is the most recent message.
			if (sender.Sent.Count > 0 && now - sender.Sent.Last() < GeoChatRules.MinInterval)
				return GeoChatThrottleVerdict.TooFrequent;
			// Only the single last content is compared, and it is kept even after its timestamp
			// expires. Sending the same text again an hour later is still refused as a duplicate.
			if (string.Equals(sender.LastContent, content, StringComparison.Ordinal))
				return GeoChatThrottleVerdict.Duplicate;
			return GeoChatThrottleVerdict.Allowed;
		}
	}

	public void Record(int playerId, string content)
	{
		var now = _timeProvider.GetUtcNow();
		var sender = _senders.GetOrAdd(playerId, _ => new Sender());
		lock (sender)
		{
			Expire(sender, now);
			sender.Sent.Enqueue(now);
			sender.LastContent = content;
		}
	}

	private static void Expire(Sender sender, DateTimeOffset now)
	{
		// A message older than an hour no longer counts.
		while (sender.Sent.Count > 0 && now - sender.Sent.Peek() > TimeSpan.FromHours(1))
			sender.Sent.Dequeue();
	}

	private sealed class Sender
	{
		public readonly Queue<DateTimeOffset> Sent = new();
		public string LastContent;
	}
}
