namespace ALDENO.Tournaments.Rttf;

/// <summary>
/// Values of <see cref="TemplateNode.Type"/> as the template reader sees them: an entry node is
/// where a seeded player enters the bracket.
/// </summary>
public static class TemplateNodeType
{
    public const int Entry = 0;
}

/// <summary>
/// Values of <see cref="TemplateNode.Type"/> as the bracket templates write them: a start node
/// takes seeded players (the same value as <see cref="TemplateNodeType.Entry"/>), a round node takes
/// winners of earlier nodes, the final node decides first place.
/// </summary>
public static class TemplateNodeTypes
{
    public const int Start = 0;
    public const int Final = 1;
    public const int Round = 2;
}
