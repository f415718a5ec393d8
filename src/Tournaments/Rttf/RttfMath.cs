namespace ALDENO.Tournaments.Rttf;

internal static class RttfMath
{
    public static int NextPow2(int n)
    {
        // Values of one and below map to one.
        return n <= 1 ? 1 : (int)System.Numerics.BitOperations.RoundUpToPowerOf2((uint)n);
    }

    /// <summary>
    /// Returns the floor of the log; callers pass powers of two, where it is exact.
    /// </summary>
    public static int Log2(int n) => System.Numerics.BitOperations.Log2((uint)n);
}
