namespace ALDENO.Extensions;

/// <summary>
/// Helpers for sequences.
/// </summary>
public static class EnumerableExtensions {
    /// <summary>
    /// True when the sequence is null or has no elements.
    /// </summary>
    public static bool NullOrEmpty<T>(this IEnumerable<T>? source)
        => source is null || !source.Any();
}
