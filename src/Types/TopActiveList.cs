/*
 * Groups hand models with two read-only int-to-int maps in one record.
 */
using System.Collections.Generic;
using ALDENO.DataProviders.Models;

namespace ALDENO.Types
{
    public record TopActiveList(List<HandModel> Hands, IReadOnlyDictionary<int, int> IncomingRating, IReadOnlyDictionary<int, int> GamesInPeriod);
}
