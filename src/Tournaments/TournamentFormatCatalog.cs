namespace ALDENO.Tournaments;

/// <summary>
/// THE single source of truth for which tournament formats exist and what flags each
/// one has. Every selection surface asks `IsKnown` / `GetFlags` here.
/// </summary>
public static class TournamentFormatCatalog
{
    // Format-type keys — THE single source of truth for the CLIENT-facing engine keys.
    public const string RoundRobin     = "RoundRobin";
    /// <summary>
    /// RoundRobin2 differs from RoundRobin only by boardsPerMatch 2 in the flags below, and maps to
    /// DoubleRoundRobin in the engine.
    /// </summary>
    public const string RoundRobin2    = "RoundRobin2";
    public const string Bracket        = "Bracket";
    public const string GroupsBracket  = "GroupsBracket";
    public const string GroupsTwoFinals = "GroupsTwoFinals";
    public const string GroupsFinalRR  = "GroupsFinalRR";
    public const string GroupsMultiFinals = "GroupsMultiFinals";
    /// <summary>
    /// A new key must be added both to the flags table and to the ToTournamentType switch, or it is
    /// known here but converts to null.
    /// </summary>
    public const string League         = "League";

    // key -> flags.
    private static readonly System.Collections.Generic.Dictionary<string, FormatFlags> Flags =
        new(System.StringComparer.OrdinalIgnoreCase)
        {
            [RoundRobin]      = new FormatFlags(Rr: 1, Groups: false, Bracket: false, Two: false, FinalRr: false, Async: false, Multi: false),
            [RoundRobin2]     = new FormatFlags(Rr: 2, Groups: false, Bracket: false, Two: false, FinalRr: false, Async: false, Multi: false),
            [Bracket]         = new FormatFlags(Rr: 0, Groups: false, Bracket: true,  Two: false, FinalRr: false, Async: false, Multi: false),
            [GroupsBracket]   = new FormatFlags(Rr: 0, Groups: true,  Bracket: true,  Two: false, FinalRr: false, Async: false, Multi: false),
            [GroupsTwoFinals] = new FormatFlags(Rr: 0, Groups: true,  Bracket: true,  Two: true,  FinalRr: false, Async: false, Multi: false),
            [GroupsFinalRR]   = new FormatFlags(Rr: 0, Groups: true,  Bracket: false, Two: false, FinalRr: true,  Async: false, Multi: false),
            [GroupsMultiFinals] = new FormatFlags(Rr: 0, Groups: true, Bracket: true, Two: false, FinalRr: false, Async: false, Multi: true),
            [League]          = new FormatFlags(Rr: 1, Groups: false, Bracket: false, Two: false, FinalRr: false, Async: true, Multi: false),
        };

    /// <summary>All format keys the catalog knows about.</summary>
    public static System.Collections.Generic.IReadOnlyCollection<string> Keys => Flags.Keys;

    /// <summary> True if the catalog has this key at all.</summary>
    public static bool IsKnown(string type) => type != null && Flags.ContainsKey(type);

    /// <summary>The format's flags, or null if unknown.</summary>
    public static FormatFlags? GetFlags(string type) =>
        type != null && Flags.TryGetValue(type, out var f) ? f : null;

    /// <summary>
    /// Normalize any of the historically-used keys (legacy backend keys like
    /// "SingleElimination"/"Mixed") to the client engine key on this server.
    /// Unknown keys pass through unchanged.
    /// </summary>
    public static string? NormType(string? raw)
    {
        // Blank, whitespace-only or null input yields null rather than a key, so callers cannot
        // tell "no format given" from an unknown format only by checking for null.
        if (string.IsNullOrWhiteSpace(raw)) return null;
        // Backend-only legacy keys first.
        var canonical = raw.Equals("SingleElimination", System.StringComparison.OrdinalIgnoreCase)
            ? Bracket
            : raw.Equals("Mixed", System.StringComparison.OrdinalIgnoreCase)
                ? GroupsBracket
                : raw;
        // Then any catalog key, case-insensitively.
        foreach (var k in Flags.Keys)
            if (k.Equals(canonical, System.StringComparison.OrdinalIgnoreCase)) return k;
        // An unrecognised key is returned as given (a legacy alias already mapped), so the result
        // is not guaranteed to pass IsKnown.
        return canonical;
    }

    /// <summary>
    /// Concrete TournamentType enum for the engine. Unknown keys return null.
    /// </summary>
    public static Types.TournamentType? ToTournamentType(string? type)
    {
        // Switch cases compare ordinally against the constants, which works only because NormType
        // has already returned the catalog's own casing. All four group formats collapse to Mixed,
        // so converting back with FromTournamentType gives GroupsBracket and loses the
        // distinction.
        return NormType(type) switch
        {
            RoundRobin       => Types.TournamentType.RoundRobin,
            RoundRobin2      => Types.TournamentType.DoubleRoundRobin,
            Bracket          => Types.TournamentType.SingleElimination,
            League           => Types.TournamentType.League,
            GroupsBracket or GroupsFinalRR or GroupsTwoFinals or GroupsMultiFinals => Types.TournamentType.Mixed,
            _ => (Types.TournamentType?)null,
        };
    }

    /// <summary>
    /// Best-effort client-key for a TournamentType.
    /// </summary>
    public static string FromTournamentType(Types.TournamentType type) => type switch
    {
        Types.TournamentType.RoundRobin           => RoundRobin,
        Types.TournamentType.DoubleRoundRobin     => RoundRobin2,
        Types.TournamentType.SingleElimination    => Bracket,
        Types.TournamentType.Mixed                => GroupsBracket,
        Types.TournamentType.League               => League,
        Types.TournamentType.ConsolationShort 
            or Types.TournamentType.ConsolationLong 
            or Types.TournamentType.ConsolationMixed => Bracket,
        _ => RoundRobin,
    };
}
