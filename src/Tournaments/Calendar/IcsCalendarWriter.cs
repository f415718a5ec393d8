/*
 * Builds the iCalendar text for one tournament event and parses a comma-separated reminder list
 * into minute offsets. TryParseAlarms yields sorted, unique minutes that fit the alarm argument of
 * Write. Write and WriteCancellation both lead to the private Write, which emits every content
 * line through AppendLine so that lines are folded and end in CRLF. TEXT values pass through
 * EscapeText and quoted parameter values through QuoteParam.
 */
using System.Globalization;
using System.Text;

namespace ALDENO.Tournaments.Calendar;

/// <summary>RFC 5545 calendar I/O for tournament alarms and iCalendar objects. The parser keeps the accepted edit format
/// deliberately small: at most three unique non-negative whole-minute reminders per tournament.</summary>
public static class IcsCalendarWriter
{
    /// <summary>
    /// Largest accepted reminder offset is 1440 minutes, which is one day before the start.
    /// </summary>
    public const int MaxAlarmMinutes = 24 * 60;
    public const int MaxAlarms = 3;
    /// <summary>
    /// Folding limit counted in UTF-8 octets, not chars, and excluding the trailing CRLF.
    /// </summary>
    private const int MaxLineOctets = 75;
    private const int StructuredLocationRadiusMeters = 50;

    /// <summary>
    /// Null, empty or all-blank input succeeds with zero alarms.
    /// </summary>
    public static bool TryParseAlarms(string? value, out IReadOnlyList<int> alarms)
    {
        // The SortedSet drops duplicates and orders ascending, so "60, 15, 60" yields [15, 60].
        SortedSet<int> parsed = [];
        // Assigned before any early return so the out value is an empty list on failure.
        alarms = [];
        foreach (string raw in (value ?? string.Empty).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        {
            // NumberStyles.None rejects signs and decimal points, so "-5" or "1.5" fails. A value
            // too big for int also fails the parse.
            if (!int.TryParse(raw, NumberStyles.None, CultureInfo.InvariantCulture, out int minutes) || minutes > MaxAlarmMinutes)
            {
                return false;
            }
            parsed.Add(minutes);
        }
        // The count is checked after deduplication, so "5,5,5,5" succeeds as [5].
        if (parsed.Count > MaxAlarms)
        {
            return false;
        }
        alarms = [.. parsed];
        return true;
    }

    public static string Write(TournamentCalendarEvent calendarEvent, IEnumerable<int> alarmMinutes, DateTime stampUtc) =>
        Write(calendarEvent, alarmMinutes, stampUtc, cancel: false);

    public static string WriteCancellation(TournamentCalendarEvent calendarEvent, DateTime stampUtc) =>
        Write(calendarEvent with { Sequence = calendarEvent.Sequence + 1 }, [], stampUtc, cancel: true);

    private static string Write(
        TournamentCalendarEvent calendarEvent,
        IEnumerable<int> alarmMinutes,
        DateTime stampUtc,
        bool cancel)
    {
        StringBuilder ics = new();
        AppendLine(ics, "BEGIN:VCALENDAR");
        AppendLine(ics, "VERSION:2.0");
        AppendLine(ics, "PRODID:-//ALDENO//Tournament calendar//EN");
        AppendLine(ics, "CALSCALE:GREGORIAN");
        AppendLine(ics, cancel ? "METHOD:CANCEL" : "METHOD:PUBLISH");
        AppendLine(ics, "BEGIN:VEVENT");
        AppendLine(ics, "UID:" + EscapeText(calendarEvent.Uid));
        // A negative sequence is written as 0.
        AppendLine(ics, "SEQUENCE:" + Math.Clamp(calendarEvent.Sequence, 0, int.MaxValue).ToString(CultureInfo.InvariantCulture));
        if (cancel)
        {
            AppendLine(ics, "STATUS:CANCELLED");
        }
        AppendLine(ics, "DTSTAMP:" + UtcStamp(stampUtc));
        AppendLine(ics, "LAST-MODIFIED:" + UtcStamp(calendarEvent.LastModifiedUtc));
        AppendLine(ics, "DTSTART:" + UtcStamp(calendarEvent.StartUtc));
        AppendLine(ics, "DTEND:" + UtcStamp(calendarEvent.EndUtc));
        AppendLine(ics, "SUMMARY:" + EscapeText(calendarEvent.Title));
        if (calendarEvent.Location is not null)
        {
            AppendLine(ics, "LOCATION:" + EscapeText(calendarEvent.Location));
        }
        if (calendarEvent.Latitude is double latitude && calendarEvent.Longitude is double longitude)
        {
            string lat = Coordinate(latitude);
            string lon = Coordinate(longitude);
            // Apple reads only X-APPLE-STRUCTURED-LOCATION for the address under the event title (the GEO alone gives a
            // map pin without the place name); GEO stays for clients that do honour it.
            AppendLine(ics, "GEO:" + lat + ";" + lon);
            AppendLine(ics, StructuredLocation(calendarEvent, lat, lon));
        }
        AppendLine(ics, "DESCRIPTION:" + EscapeText(calendarEvent.Description));
        // URL is written without EscapeText, so commas and semicolons in it stay literal.
        AppendLine(ics, "URL:" + calendarEvent.Url);
        foreach (int minutes in alarmMinutes)
        {
            AppendLine(ics, "BEGIN:VALARM");
            AppendLine(ics, "ACTION:DISPLAY");
            AppendLine(ics, "DESCRIPTION:" + EscapeText(calendarEvent.Title));
            // A negative duration fires before DTSTART, so 15 becomes TRIGGER:-PT15M, while 0
            // fires at the start as PT0M.
            AppendLine(ics, minutes == 0 ? "TRIGGER:PT0M" : $"TRIGGER:-PT{minutes}M");
            AppendLine(ics, "END:VALARM");
        }
        AppendLine(ics, "END:VEVENT");
        AppendLine(ics, "END:VCALENDAR");
        return ics.ToString();
    }

    /// <summary>
    /// No time-zone conversion happens: the clock fields are printed as they are and followed by Z,
    /// so callers must pass UTC values.
    /// </summary>
    public static string UtcStamp(DateTime utc) => utc.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);

    /// <summary>Apple structured venue, with the address, X-APPLE-RADIUS and X-TITLE, pointing at the venue's
    /// coordinates as a geo URI.</summary>
    private static string StructuredLocation(TournamentCalendarEvent calendarEvent, string lat, string lon)
    {
        StringBuilder value = new("X-APPLE-STRUCTURED-LOCATION;VALUE=URI");
        if (calendarEvent.PlaceAddress is not null)
        {
            value.Append(";X-ADDRESS=").Append(QuoteParam(calendarEvent.PlaceAddress));
        }
        value.Append(";X-APPLE-RADIUS=").Append(StructuredLocationRadiusMeters.ToString(CultureInfo.InvariantCulture));
        // When there is no place name, the event's Location becomes the title, and when both are
        // null the title is omitted.
        string name = calendarEvent.PlaceName ?? calendarEvent.Location;
        if (name is not null)
        {
            value.Append(";X-TITLE=").Append(QuoteParam(name));
        }
        // The geo URI separates latitude and longitude with a comma, unlike the semicolon used in
        // GEO.
        return value.Append(":geo:").Append(lat).Append(',').Append(lon).ToString();
    }

    /// <summary>Up to six decimals in the invariant-culture, point-separated degree form RFC 5545's GEO uses, well under
    /// a metre of precision, more than a venue pin needs.</summary>
    private static string Coordinate(double degrees) => degrees.ToString("0.######", CultureInfo.InvariantCulture);

    /// <summary>Arbitrary text as an RFC 6868 parameter value, carets, line breaks and double quotes escaped.</summary>
    private static string QuoteParam(string value) => '"' + value
        .Replace("^", "^^", StringComparison.Ordinal)
        .Replace("\r\n", "^n", StringComparison.Ordinal)
        .Replace("\r", "^n", StringComparison.Ordinal)
        .Replace("\n", "^n", StringComparison.Ordinal)
        .Replace("\"", "^'", StringComparison.Ordinal) + '"';

    /// <summary>
    /// Backslashes are doubled first so the backslashes added by later replacements are not doubled
    /// again, and CRLF is replaced before a lone CR so the pair becomes a single \n.
    /// </summary>
    internal static string EscapeText(string value) => value
        .Replace("\\", "\\\\", StringComparison.Ordinal)
        .Replace(";", "\\;", StringComparison.Ordinal)
        .Replace(",", "\\,", StringComparison.Ordinal)
        .Replace("\r\n", "\\n", StringComparison.Ordinal)
        .Replace("\r", "\\n", StringComparison.Ordinal)
        .Replace("\n", "\\n", StringComparison.Ordinal);

    private static void AppendLine(StringBuilder ics, string line)
    {
        int octets = 0;
        for (int i = 0; i < line.Length; i++)
        {
            // A surrogate pair is measured and appended as one unit so a fold never splits a
            // four-byte UTF-8 character. A trailing lone high surrogate is taken alone.
            int length = char.IsHighSurrogate(line[i]) && i + 1 < line.Length ? 2 : 1;
            int next = Encoding.UTF8.GetByteCount(line.AsSpan(i, length));
            // Folding uses CRLF plus one space, and that space counts as the first octet of the
            // continuation line. For example, 80 ASCII chars give 75 on the first line, then a
            // space and 5 on the next.
            if (octets + next > MaxLineOctets)
            {
                ics.Append("\r\n ");
                octets = 1;
            }
            ics.Append(line, i, length);
            octets += next;
            // Skips the low surrogate already appended with its pair.
            i += length - 1;
        }
        ics.Append("\r\n");
    }
}
