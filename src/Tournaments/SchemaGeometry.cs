/*
 * Integer helpers for round-robin group sizing and match timing. C2 gives the pair count, and
 * RrRounds adds a bye round when the count is odd. MatchMinutes turns a set count into minutes,
 * extending its table linearly past the last entry: 5 sets is 5.36 + 1.39 = 6.75 games, which
 * rounds to 22 minutes. GroupSplit caps the number of groups at n/2 and puts larger groups last; n
 * = 10 with size 4 rounds 2.5 up to 3 groups, giving [3, 3, 4].
 */
using ALDENO.Types;

namespace ALDENO.Tournaments;

public static class SchemaGeometry
{
    public const int Break = 8;
    public const int DefaultTarget = 180;

    private static readonly double[] _expectedGames = [0, 1.0, 2.21, 3.97, 5.36];

    public static int C2(int k) => k >= 2 ? k * (k - 1) / 2 : 0;

    public static int RrRounds(int k) => k < 2 ? 0 : k % 2 == 1 ? k : k - 1;

    public static int MatchMinutes(int sets)
    {
        int n = Math.Max(1, sets);
        int tabled = _expectedGames.Length - 1;
        double games = n <= tabled
            ? _expectedGames[n]
            : _expectedGames[tabled] + ((n - tabled) * (_expectedGames[tabled] - _expectedGames[tabled - 1]));
        return (int)Math.Round(4.2 + (2.7 * games), MidpointRounding.AwayFromZero);
    }

    public static int[] GroupSplit(int n, GroupByMode groupBy, int groupCount, int groupSize)
    {
        int maxGroups = Math.Max(1, n / 2);
        int count = groupBy == GroupByMode.Count
            ? groupCount
            : Math.Max(1, (int)Math.Round(n / (double)Math.Clamp(groupSize, 3, 8), MidpointRounding.AwayFromZero));
        int groups = Math.Clamp(count, 1, maxGroups);
        int baseSize = n / groups;
        int extra = n % groups;
        int[] sizes = new int[groups];
        for (int i = 0; i < groups; i++)
        {
            sizes[i] = i >= groups - extra ? baseSize + 1 : baseSize;
        }

        return sizes;
    }
}
