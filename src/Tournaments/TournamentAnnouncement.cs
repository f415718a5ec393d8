using Telegram.Bot.Types;

namespace ALDENO.Tournaments;

/// <summary>
/// Bounds of the announcement re-post cadence — the single source
/// for the server clamp and the UI ranges.
/// </summary>
public static class TournamentAnnouncementLimits
{
    /// <summary>
    /// These bounds are shared by the server clamp and the UI, so changing one value changes both.
    /// </summary>
    public const int MinRepostAfterMessages = 5;
    public const int MaxRepostAfterMessages = 1000;
    public const int MinRepostAfterHours = 1;
    public const int MaxRepostAfterHours = 72;
}

/// <summary>
/// External chat-message sink for the announcement re-post cadence.
/// Named here so the per-chat counter can be ticked without leaking bot
/// implementation types.
/// </summary>
public interface IAnnouncementMessageCounter
{
	/// <summary>
	/// Takes the Telegram message itself so the counter can tell which chat it came from.
	/// </summary>
	Task CountChatMessageAsync(Message message, CancellationToken cancellationToken = default);
}

/// <summary>
/// External trigger for announcement refreshes.
/// </summary>
public interface IAnnouncementRefresher
{
	/// <summary>
	/// Synchronous by contract: it only requests a refresh and does not wait for it to happen.
	/// </summary>
	void Request(int tournamentId);
}
