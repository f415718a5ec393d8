using ALDENO.DataProviders.Models;
using ALDENO.Pagination;

namespace ALDENO.Types;

/// <summary>
/// A page of the full top: hands by position, the positions of the target player's hands, and paging.
/// </summary>
public record TopFull(Dictionary<int, HandModel> Top, List<int> PlayerPositions, PageInfo PageInfo);
