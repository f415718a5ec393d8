/*
 * Wraps a hand model list in a record; the list stays mutable.
 */
using System.Collections.Generic;
using ALDENO.DataProviders.Models;

namespace ALDENO.Types
{
    public record TopList(List<HandModel> Hands);
}
