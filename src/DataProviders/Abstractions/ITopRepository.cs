/*
 * Declares leaderboard reads: overall tops and activity tops, each addressable either by Telegram
 * chat id or by an int chat id, plus a ranking of chats. Every query takes a PageInfo for paging
 * and a target player, and the player tops accept optional newbie and image flags.
 */
using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Models;
using ALDENO.Pagination;
using ALDENO.Types;
using ALDENO.Types.ApiResponses;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Read-only top/leaderboard queries.
/// </summary>
public interface ITopRepository
{
    /// <summary>
    /// Location and distance are optional, default to null, and appear only on the overall tops,
    /// not the activity tops.
    /// </summary>
    Task<TopFull> GetTopAsync(long? telegramChatId, PageInfo pageInfo, PlayerModel targetPlayer, bool includeNewbies = false, bool includeImages = false, Point? location = null, double? distance = null,
        CancellationToken cancellationToken = default);

    Task<TopFull> GetTopWithChatIdAsync(int? chatId, PageInfo pageInfo, PlayerModel targetPlayer, bool includeNewbies = false, bool includeImages = false, Point? location = null, double? distance = null,
        CancellationToken cancellationToken = default);

    Task<TopActive> GetTopActiveAsync(long? telegramChatId, int days, PageInfo pageInfo, PlayerModel targetPlayer,
        bool includeNewbies = false, bool includeImages = false, CancellationToken cancellationToken = default);
    Task<TopActive> GetTopActiveWithChatIdAsync(int? chatId, int days, PageInfo pageInfo, PlayerModel targetPlayer, bool includeNewbies = false, bool includeImages = false, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns its page info beside the list and takes no cancellation token.
    /// </summary>
    Task<(List<TopChats> topChats, PageInfo pageInfo)> GetTopChatsAsync(PlayerModel player, PageInfo pageInfo);
}
