namespace ALDENO.Tournaments.Schedulers;

/// <summary>
/// The number of sets of a single match, by its stage: group matches use the
/// group setting, other matches of formats with groups or a bracket use the
/// bracket setting, all others the general one.
/// </summary>
internal static class StageSets
{
    public static byte ForMatch(TournamentSchema schema, bool isGroupMatch)
    {
        if (isGroupMatch)
        {
            return schema.SetsGroups;
        }

        // A format that the catalog does not know falls through to the general setting.
        FormatFlags? flags = TournamentFormatCatalog.GetFlags(schema.Type);
        return flags.HasValue && (flags.Value.Groups || flags.Value.Bracket)
            ? schema.SetsBracket
            : schema.Sets;
    }
}
