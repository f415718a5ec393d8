using ALDENO.DataProviders.Models;

namespace ALDENO.Messages;

/// <summary>
/// The reader's resolved view of one geo-chat message, ready for the wire:
/// whether it is visible at all, the round-rule distance, whether it mentions
/// the reader, whether the author blocked the reader, and — for a
/// moderator only — the moderation mark.
/// </summary>
/// <param name="AuthorBlockedReader">
/// The author added the reader to their ignore list. The message is still
/// resolved for the reader by the usual rules; this only marks it.
/// </param>
public readonly record struct GeoChatView(
	bool Visible,
	double? DistanceKm,
	bool IsMention,
	bool AuthorBlockedReader = false,
	GeoChatModerationMark Moderation = null)
{
	/// <summary>What another reader is never shown — the message does not exist for them.</summary>
	public static readonly GeoChatView Hidden = new(false, null, false);
}

/// <summary>
/// The moderation detail shown to moderators: how many players flagged the
/// message, whether the automatic rule has already hidden it, and the
/// author's ban.
/// </summary>
public sealed record GeoChatModerationMark(int OpenReports, bool AutoHidden, PlayerBan AuthorBan);

/// <summary>
/// Decides what one reader may see, and shortens distances to the wire precision once.
///
/// A deleted message is never shown; neither is the message of an author the
/// reader has blocked, nor, to anyone but a moderator, one hidden from players.
/// Otherwise a message is shown when the first rule applies:
/// 1. the reader's own message, without a distance;
/// 2. a message naming the reader, with no round at all;
/// 3. any other message when the reader's round is unlimited, or when it lies
///    within the reader's effective radius.
/// Distances are then cut to the precision the wire carries.
/// </summary>
public static class GeoChatVisibility
{
	public static GeoChatView Resolve(
		GeoChatMessageModel message,
		GeoChatReaderState reader,
		BlockRelations blocks,
		GeoChatModeration moderation)
	{
		// Deletion is checked first, so even a moderator and the author never see a deleted
		// message.
		if (message.DeletedAt != null)
			return GeoChatView.Hidden;
		// The mark reaches the moderators only.
		var mark = reader.IsModerator
			? new GeoChatModerationMark(message.OpenReports, moderation.AutoHidden(message), moderation.AuthorBan(message))
			: null;
		// The author's own message is returned before the block and hidden-from-players checks, so
		// an author still sees their own hidden message, with the moderation mark if they are a
		// moderator.
		if (message.SenderId == reader.PlayerId)
			return new GeoChatView(true, null, false, false, mark);
		if (blocks.Blocked.Contains(message.SenderId))
			return GeoChatView.Hidden;
		// Moderators still see what is hidden from players.
		if (!reader.IsModerator && moderation.HiddenFromPlayers(message))
			return GeoChatView.Hidden;

		double? distance = reader.HasLocation
			? GeoCell.DistanceKm(reader.Latitude!.Value, reader.Longitude!.Value, message.Latitude, message.Longitude)
			: null;
		var isMention = message.Mentions.Any(m => m.PlayerId == reader.PlayerId);
		// A null distance makes the comparison false. So a reader without a location who is not
		// unlimited sees only their own messages and mentions. A radius of zero or less admits
		// nothing by distance.
		var shown = isMention || reader.Unlimited || (reader.EffectiveRadiusKm > 0 && distance <= reader.EffectiveRadiusKm);
		if (!shown)
			return GeoChatView.Hidden;

		// The distance is rounded only here, after the radius test, so the test uses the exact
		// value.
		return new GeoChatView(
			true,
			distance is null ? null : GeoCell.RoundDistanceKm(distance.Value),
			isMention,
			blocks.BlockedBy.Contains(message.SenderId),
			mark);
	}
}
