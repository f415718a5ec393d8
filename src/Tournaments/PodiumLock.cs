using ALDENO.DataProviders.Models;
using ALDENO.Tournaments.Schedulers;
using ALDENO.Types;

namespace ALDENO.Tournaments;

/// <summary>
/// Whether the 1.-2.-3. podium is fully determined. Pure evaluation only — no writes.
///
/// Bracket formats: the place-1 and place-3 matches (or, while such a match still has an
/// empty slot, the match feeding it) are decided.
/// Round robin: the top three are separated from each other and from everyone else by
/// competition points that the remaining open matches can no longer close.
/// </summary>
public static partial class PodiumLock
{
    /// <summary>
    /// Only wins score; a draw or undecided match adds nothing to either side.
    /// </summary>
    private const int WinPoints = 2;

    public static bool IsPodiumDecided(TournamentModel tournament)
    {
        var matches = tournament.Matches;
        if (matches is null || matches.Count == 0)
        {
            return false;
        }

        var formatType = tournament.Schema?.Type;
        FormatFlags? flags = formatType is null ? null : TournamentFormatCatalog.GetFlags(formatType);
        // Format flags win over the tournament type; the type list is only used when the schema
        // yields no flags.
        var isBracket = flags is { Bracket: true } or { Two: true }
                        || (flags is null && tournament.TournamentType is
                            TournamentType.Single or TournamentType.Double or TournamentType.FlexibleSingle
                            or TournamentType.EpDoubleBracket or TournamentType.EpSingleBracket);
        var isFinalRoundRobin = flags is { FinalRr: true };

        // A final round robin is never reported as decided here.
        if (isFinalRoundRobin)
        {
            return false;
        }

        return isBracket ? EvaluateBracket(matches) : EvaluateRoundRobin(tournament);
    }

    private static bool EvaluateBracket(IReadOnlyList<TournamentMatchModel> matches)
    {
        var playoff = matches.Where(m => !GroupRoundCoding.IsGroupRound(m.Round)).ToList();
        if (playoff.Count == 0)
        {
            return false;
        }

        // Builds a dictionary and discards it; ToDictionary throws when two playoff matches share
        // an id.
        _ = playoff.ToDictionary(m => m.Id);

        // A place is fixed once the match that decides it is decided.
        var goldSink = FindPlaceSink(1, playoff);
        var goldFixed = goldSink is not null && IsDecided(goldSink);
        var bronzeSink = FindPlaceSink(3, playoff);
        var bronzeFixed = bronzeSink is not null && IsDecided(bronzeSink);

        return goldFixed && bronzeFixed;
    }

    private static bool EvaluateRoundRobin(TournamentModel tournament)
    {
        var active = tournament.Participants.Where(p => p.RemovedAt is null).ToList();
        if (active.Count < 3)
        {
            return false;
        }

        var pts = active.ToDictionary(p => p.Id, _ => 0);
        var openCount = active.ToDictionary(p => p.Id, _ => 0);

        foreach (var match in tournament.Matches)
        {
            // Matches with an empty slot, or with a removed or unknown participant, neither add
            // points nor count as open.
            if (match.Participant1Id is not { } id1 || match.Participant2Id is not { } id2)
            {
                continue;
            }

            if (!pts.ContainsKey(id1) || !pts.ContainsKey(id2))
            {
                continue;
            }

            // An open match counts against both sides as a possible future win for either.
            if (IsOpen(match))
            {
                openCount[id1]++;
                openCount[id2]++;
                continue;
            }
            {
                if (Winner(match) is { } winnerId)
                {
                    pts[winnerId] += WinPoints;
                }
            }
        }

        // The podium is fixed once no outstanding open match can let a participant outside
        // the top three reach a podium participant's competition points.
        var nameById = active.ToDictionary(p => p.Id, p => p.Player?.CustomName ?? p.Player?.Name ?? string.Empty);
        var (walkoverScore1, walkoverScore2) = RoundRobinRanker.ParseWalkoverScore(tournament.WalkoverScore);
        var ranked = RoundRobinRanker.RankTiedSet(pts.Keys, pts, tournament.Matches, walkoverScore1, walkoverScore2, id => nameById[id]);
        var topThree = ranked.Take(3).ToList();
        // Every outsider must be unable to reach every podium participant; one reachable pair
        // keeps the podium open.
        var outsidersSeparated = ranked.Skip(3).All(outsider => topThree.All(podium => Separated(pts, openCount, podium, outsider)));
        if (!outsidersSeparated)
        {
            return false;
        }

        // The podium iterates best-first; no adjacent podium pair may still be able to
        // swap when an open match lands.
        for (var index = 0; index < topThree.Count - 1; index++)
        {
            var higher = topThree[index];
            var lower = topThree[index + 1];
            var separated = Separated(pts, openCount, higher, lower);
            if (!separated)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True when the lower participant can no longer reach the higher one's points even by
    /// winning all its open matches, or when neither has an open match left.
    /// </summary>
    private static bool Separated(Dictionary<int, int> pts, Dictionary<int, int> openCount, int higher, int lower) =>
        pts[lower] + WinPoints * openCount[lower] < pts[higher]
        || (openCount[higher] == 0 && openCount[lower] == 0);

    /// <summary>
    /// The open matches that can still change a podium placement: every open group-round
    /// match and every open playoff match that leads to a place-award match.
    /// Empty for formats that are not brackets.
    /// </summary>
    public static IReadOnlyCollection<int> OpenMatchesAffectingPlacement(TournamentModel tournament)
    {
        var matches = tournament.Matches;
        if (matches is null || matches.Count == 0)
        {
            return Array.Empty<int>();
        }

        var formatType = tournament.Schema?.Type;
        FormatFlags? flags = formatType is null ? null : TournamentFormatCatalog.GetFlags(formatType);
        var isBracket = flags is { Bracket: true } or { Two: true }
                        || (flags is null && tournament.TournamentType is
                            TournamentType.Single or TournamentType.Double or TournamentType.FlexibleSingle
                            or TournamentType.EpDoubleBracket or TournamentType.EpSingleBracket);
        if (!isBracket)
        {
            return Array.Empty<int>();
        }

        var byId = matches.Where(m => !GroupRoundCoding.IsGroupRound(m.Round)).ToDictionary(m => m.Id);
        var gated = new List<int>();
        // Group-round matches come from the full list, but the downstream walk only follows
        // playoff matches in byId.
        foreach (var open in matches)
        {
            if (!IsOpen(open))
            {
                continue;
            }

            if (GroupRoundCoding.IsGroupRound(open.Round) || ReachesPlaceAward(open, byId))
            {
                gated.Add(open.Id);
            }
        }

        return gated;
    }

    /// <summary>
    /// True when the match itself or any match downstream of it (via NextMatchId or
    /// LoserNextMatchId) awards a place.
    /// </summary>
    private static bool ReachesPlaceAward(TournamentMatchModel start, IReadOnlyDictionary<int, TournamentMatchModel> byId)
    {
        // The seen set stops the walk from looping on a cycle in the next-match links.
        var seen = new HashSet<int>();
        var stack = new Stack<TournamentMatchModel>();
        stack.Push(start);
        while (stack.Count > 0)
        {
            var m = stack.Pop();
            if (!seen.Add(m.Id))
            {
                continue;
            }

            if (m.PlaceAwarded is not null)
            {
                return true;
            }

            if (m.NextMatchId is { } nextId && byId.TryGetValue(nextId, out var next))
            {
                stack.Push(next);
            }

            if (m.LoserNextMatchId is { } loserId && byId.TryGetValue(loserId, out var loser))
            {
                stack.Push(loser);
            }
        }

        return false;
    }

    private static bool IsOpen(TournamentMatchModel m) =>
        m.Status is TournamentMatchStatus.Scheduled or TournamentMatchStatus.InProgress
            or TournamentMatchStatus.Sent or TournamentMatchStatus.Forwarded;

    /// <summary>
    /// The winner of a match: the walkover winner when one is set, otherwise the side with
    /// the higher score once the match is decided. Null while the match is not decided.
    /// </summary>
    private static int? Winner(TournamentMatchModel m)
    {
        // A walkover with a set winner is decided by that winner, whatever the scores.
        if (m.Status == TournamentMatchStatus.Walkover && m.WalkoverWinnerId is { } walkoverWinner)
        {
            return walkoverWinner;
        }

        // A draw with equal scores has no winner; missing scores count as zero.
        return !IsDecided(m) || m.Score1.GetValueOrDefault() == m.Score2.GetValueOrDefault()
            ? null
            : (m.Score1.GetValueOrDefault() > m.Score2.GetValueOrDefault() ? m.Participant1Id : m.Participant2Id);
    }

    /// <summary>
    /// A place-tagged match outside the Final that still has an empty slot:
    /// its place is settled by the match feeding it.
    /// </summary>
    private static bool IsSink(TournamentMatchModel m) =>
        m.PlaceAwarded is not null && m.Bracket != BracketKind.Final && (m.Participant1Id is null || m.Participant2Id is null);

    private static TournamentMatchModel? FindPlaceSink(
        int place,
        List<TournamentMatchModel> playoff)
    {
        var tagged = playoff.FirstOrDefault(m => m.PlaceAwarded == place);
        if (tagged is null)
        {
            return null;
        }

        // For a sink, the first match whose NextMatchId points at it decides the place; only that
        // winner feed is searched, not a loser feed.
        return IsSink(tagged)
            ? playoff.FirstOrDefault(m => m.NextMatchId == tagged.Id)
            : tagged;
    }
}
