using System.Globalization;

namespace ALDENO.Helpers;

/// <summary>
/// How a date reads in running text, written the way an English or a Japanese<br/>
/// reader expects it.<br/>
/// </summary>
public static class DateText
{
    /// <summary>
    /// The day and the month of <paramref name="date"/> - <c>2 February</c>, or<br/>
    /// <c>2月2日</c> - with the year left out.<br/>
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="culture">The culture - English or Japanese.</param>
    /// <returns>The date as the culture writes it.</returns>
    public static string DayMonth(DateTime date, CultureInfo culture)
    {
        // The format string is given the culture too, so "MMMM" is the month's name in that
        // culture's language; every culture but Japanese gets the English day-first layout.
        return date.ToString(IsJapanese(culture) ? "M月d日" : "d MMMM", culture);
    }

    /// <summary>
    /// The same, for a <see cref="DateOnly"/>.<br/>
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="culture">The culture - English or Japanese.</param>
    /// <returns>The date as the culture writes it.</returns>
    public static string DayMonth(DateOnly date, CultureInfo culture)
    {
        // Midnight is only there to make a DateTime; the format shows no time, so it never
        // appears.
        return DayMonth(date.ToDateTime(TimeOnly.MinValue), culture);
    }

    /// <summary>
    /// The day, the month and the year of <paramref name="date"/> - <c>2 February 2026</c>,<br/>
    /// or <c>2026年2月2日</c>.<br/>
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="culture">The culture - English or Japanese.</param>
    /// <returns>The date as the culture writes it.</returns>
    public static string DayMonthYear(DateTime date, CultureInfo culture)
    {
        return date.ToString(IsJapanese(culture) ? "yyyy年M月d日" : "d MMMM yyyy", culture);
    }

    /// <remarks>
    /// Checks the language only, so a culture with no region, such as "ja", counts too.
    /// </remarks>
    internal static bool IsJapanese(CultureInfo culture)
    {
        // Any region of Japanese, or none, gets the Japanese layout; every other language falls
        // back to the day-month form.
        return culture.TwoLetterISOLanguageName == "ja";
    }
}
