/*
 * Wraps a node list and yields its entry nodes sorted by number.
 */
using System.Collections.Generic;
using System.Linq;

namespace ALDENO.Tournaments.Rttf;
public sealed record Template(IReadOnlyList<TemplateNode> Nodes)
{
    /// <summary>
    /// Re-filters on every read; equal numbers keep their list order.
    /// </summary>
    public IEnumerable<TemplateNode> EntryNodes { get => Nodes.Where(n => n.Type == TemplateNodeType.Entry).OrderBy(n => n.Number); }
}
