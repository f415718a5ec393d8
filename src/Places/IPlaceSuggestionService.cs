using ALDENO.Types;

namespace ALDENO.Places;

/// <summary>
/// Converts a user-supplied map link or place text into reusable place fields. Callers treat the
/// result as a suggestion and keep the original input until the user explicitly confirms edits.
/// </summary>
public interface IPlaceSuggestionService
{
    /// <summary>
    /// Returns a suggestion only; callers keep the original input until it is confirmed.
    /// </summary>
    Task<PlaceParseResult> ParseAsync(
        PlaceParseInput input,
        CancellationToken cancellationToken = default);
}
