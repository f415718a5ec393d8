/*
 * Bundles an int-keyed map of hand and int pairs, a list of player positions, and page info.
 */
using System.Collections.Generic;
using ALDENO.DataProviders.Models;
using ALDENO.Pagination;

namespace ALDENO.Types;

public record TopActive(Dictionary<int, (HandModel, int)> Top, List<int> PlayerPositions, PageInfo PageInfo);
