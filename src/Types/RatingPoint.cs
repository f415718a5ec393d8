namespace ALDENO.Types;

/// <summary>
/// A hand's rating at a moment.
/// </summary>
public record RatingPoint(DateTime Date, int Rating);
