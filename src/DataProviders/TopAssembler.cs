/*
 * Turns already-ranked lists into one page of results plus paging metadata. Each builder numbers
 * entries from 1 in list order, slices a page using StartIndex and PageSize, and returns a copy of
 * PageInfo whose TotalItems is the full count. The hand builders also report every position held
 * by the target player's hands across the whole list, not only the current page.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Pagination;
using ALDENO.Types;
using ALDENO.Types.ApiResponses;

namespace ALDENO.DataProviders;

// Shapes ranked lists into paged API responses.
internal static class TopAssembler
{
    public static TopFull BuildFull(TopList list, PageInfo pageInfo, PlayerModel? targetPlayer)
    {
        // Positions are 1-based, so the first hand in the list gets position 1.
        var indexed = list.Hands
            .Select((hand, index) => new { Hand = hand, Position = index + 1 })
            .ToList();

        // With no target player the result is an empty list rather than null.
        var targetPositions = targetPlayer != null
            ? indexed
                .Where(h => targetPlayer.Hands.Select(p => p.Id).Contains(h.Hand.Id))
                .Select(h => h.Position)
                .ToList()
            : new List<int>();

        // With StartIndex 20 and PageSize 10 this keeps positions 21 through 30, keyed by
        // position.
        var ranked = indexed
            .Skip(pageInfo.StartIndex)
            .Take(pageInfo.PageSize)
            .ToDictionary(k => k.Position, v => v.Hand);

        return new TopFull(ranked, targetPositions, pageInfo with { TotalItems = indexed.Count });
    }

    public static TopActive BuildActive(TopActiveList list, PageInfo pageInfo, PlayerModel? targetPlayer)
    {
        var indexed = list.Hands
            .Select((hand, index) => new { Hand = hand, Position = index + 1 })
            .ToList();

        List<int> targetPositions;
        if (targetPlayer != null)
        {
            var targetIds = targetPlayer.Hands.Select(p => p.Id).ToHashSet();
            targetPositions = indexed
                .Where(h => targetIds.Contains(h.Hand.Id))
                .Select(h => h.Position)
                .ToList();
        }
        else
        {
            targetPositions = new List<int>();
        }

        // Each entry holds the hand, its rating change over the period and its games in that
        // period.
        var rated = new Dictionary<int, (HandModel Hand, int Delta, int GamesInPeriod)>(pageInfo.PageSize);
        foreach (var entry in indexed.Skip(pageInfo.StartIndex).Take(pageInfo.PageSize))
        {
            // Every paged hand id must be present in IncomingRating and GamesInPeriod, or the
            // indexer throws; rating 1520 against incoming 1500 gives a Delta of 20.
            rated.Add(entry.Position, (entry.Hand,
                entry.Hand.Rating - list.IncomingRating[entry.Hand.Id],
                list.GamesInPeriod[entry.Hand.Id]));
        }

        return new TopActive(rated, targetPositions, pageInfo with { TotalItems = indexed.Count });
    }

    // Chat roster entries joined with per-chat game counts, sorted by distance from the player (nulls last),
    // then by the player's games at the chat, then by total games.
    public static (List<TopChats> Data, PageInfo PageInfo) BuildChats(
        IReadOnlyList<ChatRosterEntry> roster,
        IReadOnlyDictionary<int, int> totalGamesByChat,
        IReadOnlyDictionary<int, int> playerGamesByChat,
        PageInfo pageInfo)
    {
        // Chats missing from totalGamesByChat are dropped, and a missing player count becomes 0.
        var chatsWithGames = roster
            .Where(ch => totalGamesByChat.ContainsKey(ch.ChatId))
            .Select(ch => new TopChats(ch.ChatId, ch.ChatName, ch.ChatLink,
                playerGamesByChat.TryGetValue(ch.ChatId, out var pg) ? pg : 0,
                totalGamesByChat[ch.ChatId],
                ch.Distance))
            .OrderBy(c => c.Distance ?? double.MaxValue)
            .ThenByDescending(c => c.TotalPlayerGames)
            .ThenByDescending(c => c.TotalGames)
            .ToList();

        var page = chatsWithGames.Skip(pageInfo.StartIndex).Take(pageInfo.PageSize).ToList();
        // TotalItems counts only the chats that survived the filter, not the whole roster.
        return (page, pageInfo with { TotalItems = chatsWithGames.Count });
    }
}
