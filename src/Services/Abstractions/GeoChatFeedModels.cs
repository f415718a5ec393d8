using System.Collections.Generic;

namespace ALDENO.Services.Abstractions;

/// <summary>
/// One entry in the admin GeoChat feed: the persisted row plus the view contribution a
/// catalog module turned it into. The controller renders
/// <see cref="View"/> (a <c>GeoChatView</c>, pinned to score-feed.mjs in ALDENO.Shared)
/// verbatim, so the feed row and the map popup can't diverge. The display model rides along
/// for any controller-side affordance that needs the raw text.
/// </summary>
public sealed record GeoChatFeedItem(
    ALDENO.DataProviders.Models.GeoChatMessageModel Message,
    ALDENO.Messages.GeoChatView View);

/// <summary>
/// One poll page. <see cref="Items"/> is oldest-first — the client's appendFeedItems merges
/// incremental fetches idempotently. <see cref="HasMore"/> drives the "show earlier" button;
/// <see cref="Reader"/> feeds the footer affordance. <see cref="ChatBan"/> mirrors the
/// website so the compose area can render the ban banner.
/// </summary>
public sealed record GeoChatFeedPage(
    IReadOnlyList<GeoChatFeedItem> Items,
    bool HasMore,
    ALDENO.Messages.GeoChatReaderState Reader,
    ALDENO.Messages.PlayerBan? ChatBan = null);
