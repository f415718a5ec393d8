/*
 * Packs a group number and a round within that group into one negative round value, and decodes it
 * back.
 */
namespace ALDENO.Tournaments.Schedulers
{
    static internal class GroupRoundCoding
    {
        const int Stride = 100;
        public static int Encode(int groupNumber, int roundWithinGroup) => -(groupNumber * Stride) + roundWithinGroup;
        public static bool IsGroupRound(int? round) => round.HasValue && round.Value < 0;
        /// <summary>
        /// Example: group 1, round 3 encodes to -97, and (97 + 99) / 100 gives group 1 again.
        /// </summary>
        public static int GroupOf(int round) => (-round + Stride - 1) / Stride;
        public static int RoundWithinGroupOf(int round) => round + GroupOf(round) * Stride;
    }
}
