/*
 * Decides whether a player may add a tournament to a calendar or should get a cancellation, and
 * builds a TournamentCalendarEvent for them. Build takes its times from the start date and an
 * estimated duration. It puts together a translated description and produces prefilled Google
 * Calendar and Outlook links. EstimateDuration falls back to a two-hour default with an
 * explanatory note unless the tournament is a one-day, non-league format with a participant limit.
 * In that case it asks SchemaCalculator for a duration and rounds it up to half-hour steps.
 */
using System.Globalization;
using System.Text;
using ALDENO.Configuration;
using ALDENO.DataProviders.Models;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Tournaments.Calendar;

public static class TournamentCalendar
{
    public const string TitlePrefix = "🏓 ";
    public const int DefaultDurationMinutes = 2 * 60;

    /// <summary>
    /// AddQuery is appended to the short tournament URL to form PhoneUrl.
    /// </summary>
    public const string AddQuery = "cal=1";
    public const string ChangedQuery = "cal=changed";
    public const string RemovedQuery = "cal=removed";

    /// <summary>
    /// Step used to round calculated durations up; a calculated duration is never shorter than one
    /// step.
    /// </summary>
    private const int RoundingMinutes = 30;

    /// <summary>
    /// True only while registration is open with a start date set, and the player either manages
    /// the tournament or is an active participant.
    /// </summary>
    public static bool IsAvailable(TournamentModel tournament, int playerId) =>
        IsOpenForEvents(tournament)
        && (tournament.IsManagedBy(playerId)
            || tournament.Participants.Any(p => p.PlayerId == playerId && p.IsActive));

    /// <summary>
    /// Checks only the participant's own IsActive flag, not which tournament that participant
    /// belongs to.
    /// </summary>
    public static bool IsAvailable(TournamentModel tournament, TournamentParticipantModel participant) =>
        IsOpenForEvents(tournament) && participant.IsActive;

    private static bool IsOpenForEvents(TournamentModel tournament) =>
        tournament.Status == TournamentStatus.Registration
        && tournament.StartDate.HasValue;

    /// <summary>
    /// Needs a start date but not open registration. Example: a player whose participation is no
    /// longer active in a Registration-stage tournament gets true, and so does everyone once the
    /// tournament is Cancelled.
    /// </summary>
    public static bool IsCancellationAvailable(TournamentModel tournament, int playerId) =>
        tournament.StartDate.HasValue && (
            tournament.Status == TournamentStatus.Cancelled
            || (!tournament.IsManagedBy(playerId)
                && !tournament.Participants.Any(p => p.PlayerId == playerId && p.IsActive)));

    public static TournamentCalendarEvent Build(
        TournamentModel tournament,
        int playerId,
        TranslationBase translation,
        AldenoConfiguration configuration)
    {
        // A tournament that passed IsAvailable always has a start date, so this throw is only
        // reached when that check was skipped.
        if (!tournament.StartDate.HasValue)
        {
            throw new ArgumentException("The tournament has no start date.", nameof(tournament));
        }

        // SpecifyKind relabels the stored value as UTC without shifting it.
        var start = DateTime.SpecifyKind(tournament.StartDate.Value, DateTimeKind.Utc);
        var (durationMinutes, calculated, durationNote) = EstimateDuration(tournament, translation);
        var end = start.AddMinutes(durationMinutes);
        // Example: "Cup" becomes "🏓 Cup", while a name already starting with the emoji is kept as
        // is, even with no space after it.
        var title = tournament.Name.StartsWith(TitlePrefix.TrimEnd(), StringComparison.Ordinal)
            ? tournament.Name
            : TitlePrefix + tournament.Name;

        var location = TournamentPlace.Line(tournament);
        // A blank time zone becomes null, so AppendQuery leaves ctz out of the Google link.
        var timeZoneId = NullIfBlank(tournament.Venue?.TimeZone);
        var url = configuration.TournamentShortUrl(tournament.Id);

        // Description lines, joined by newlines: the end and duration note, the entry fee when one
        // is set, then the tournament page URL.
        var body = new List<string>
        {
            Format(translation, translation.Tournament_Calendar_Description_End, durationNote)
        };
        if (NullIfBlank(tournament.EntryFeeNote) is { } fee)
        {
            body.Add(Format(translation, translation.Tournament_Calendar_Description_Fee, fee));
        }

        body.Add(Format(translation, translation.Tournament_Calendar_Description_Page, url));
        var description = string.Join('\n', body);

        return new TournamentCalendarEvent
        {
            Uid = $"tour-{tournament.Id}-{playerId}@events.example",
            Sequence = tournament.Version,
            Title = title,
            StartUtc = start,
            EndUtc = end,
            UtcOffsetMinutes = tournament.StartDateUtcOffsetMinutes,
            TimeZoneId = timeZoneId,
            DurationMinutes = durationMinutes,
            DurationCalculated = calculated,
            DurationNote = durationNote,
            PlaceName = TournamentPlace.Name(tournament),
            PlaceAddress = TournamentPlace.Address(tournament),
            Location = location,
            Latitude = tournament.Venue?.Location?.Y,
            Longitude = tournament.Venue?.Location?.X,
            Description = description,
            Url = url,
            PhoneUrl = url + "?" + AddQuery,
            GoogleUrl = GoogleUrl(title, start, end, description, location, timeZoneId),
            OutlookUrl = OutlookUrl(title, start, end, description, location),
            LastModifiedUtc = DateTime.SpecifyKind(tournament.UpdatedAt, DateTimeKind.Utc)
        };
    }

    internal static (int durationMinutes, bool calculated, string basis) EstimateDuration(
        TournamentModel tournament,
        TranslationBase translation)
    {
        // Schema is preferred over Plan. The format comes from TournamentType, or else from the
        // schema's type.
        var schema = tournament.Schema ?? tournament.Plan;
        var type = tournament.TournamentType ?? TournamentFormatCatalog.ToTournamentType(schema?.Type);
        if (!type.HasValue)
        {
            return (DefaultDurationMinutes, false, translation.Tournament_Calendar_Basis_NoFormat);
        }

        // Leagues and multi-day formats keep the default length; the note names the format.
        if (type is TournamentType.League || !tournament.IsOneDayFormat)
        {
            var typeName = TournamentService.TournamentTypeName(type.Value, translation);
            return (DefaultDurationMinutes, false, Format(translation, translation.Tournament_Calendar_Basis_MultiDay, typeName));
        }

        // A null or below-two participant limit leaves nothing to size the event by.
        if (tournament.MaxParticipants is null or < 2)
        {
            return (DefaultDurationMinutes, false, translation.Tournament_Calendar_Basis_NoLimit);
        }

        // Without a schema, a default one for the format and sets per match is used. A schema
        // without a type takes the tournament's format.
        schema = schema is null
            ? SchemaCalculator.DefaultSchemaFor(type.Value, tournament.SetsInMatch)
            : schema.Type is null
                ? schema with { Type = TournamentFormatCatalog.FromTournamentType(type.Value) }
                : schema;
        // Validation may return an adjusted schema; when it returns none, the unvalidated schema
        // is used.
        var validation = TournamentSchemaValidator.Validate(
            schema, tournament.MaxParticipants.Value, requireType: false, isPlan: false);
        schema = validation.Schema ?? schema;

        // Table count order: the schema's own count, then the tournament's TablesCount, then the
        // calculator's recommendation for a one-table estimate, and finally 1.
        var tables = schema.Tables ?? (int)(tournament.TablesCount ?? 0);
        if (tables < 1)
        {
            tables = SchemaCalculator.Estimate((int)tournament.MaxParticipants, 1, SchemaGeometry.DefaultTarget, schema).RecommendedTablesCount ?? 1;
        }

        var duration = SchemaCalculator.Estimate((int)tournament.MaxParticipants, tables, SchemaGeometry.DefaultTarget, schema).TotalDurationMinutes;
        // Rounds up to the next 30 minutes. Example: 95 gives (95+29)/30*30 = 120, and 120 stays
        // 120; 0 gives 30 through Math.Max.
        var rounded = Math.Max(RoundingMinutes, (duration + RoundingMinutes - 1) / RoundingMinutes * RoundingMinutes);
        var formatName = TournamentService.TournamentTypeName(type.Value, translation);

        return (rounded, true, Format(translation, translation.Tournament_Calendar_Basis_Calculated,
            formatName, tournament.MaxParticipants.Value, tables));
    }

    private static string GoogleUrl(
        string title,
        DateTime start,
        DateTime end,
        string details,
        string? location,
        string? timeZoneId)
    {
        // Dates go in as two UTC stamps joined by a slash. Each text value passes through
        // AppendQuery.
        var url = new StringBuilder("https://calendar.google.com/calendar/render?action=TEMPLATE");
        AppendQuery(url, "text", title);
        url.Append("&dates=").Append(IcsCalendarWriter.UtcStamp(start)).Append('/').Append(IcsCalendarWriter.UtcStamp(end));
        AppendQuery(url, "details", details);
        AppendQuery(url, "location", location);
        AppendQuery(url, "ctz", timeZoneId);
        return url.ToString();
    }

    private static string OutlookUrl(string title, DateTime start, DateTime end, string body, string? location)
    {
        // The 'Z' suffix is literal text; it is correct because start and end arrive already
        // labelled UTC from Build.
        var url = new StringBuilder("https://outlook.live.com/calendar/0/deeplink/compose?path=%2Fcalendar%2Faction%2Fcompose&rru=addevent");
        AppendQuery(url, "subject", title);
        AppendQuery(url, "startdt", start.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
        AppendQuery(url, "enddt", end.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
        AppendQuery(url, "location", location);
        AppendQuery(url, "body", body);
        return url.ToString();
    }

    /// <summary>
    /// Null or empty values add no parameter at all; the others are percent-encoded.
    /// </summary>
    private static void AppendQuery(StringBuilder url, string name, string? value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            url.Append('&').Append(name).Append('=').Append(Uri.EscapeDataString(value));
        }
    }

    /// <summary>
    /// Formats with the translation's culture, so numbers in the notes follow that language.
    /// </summary>
    private static string Format(TranslationBase translation, string format, params object[] args) =>
        string.Format(translation.CultureInfo, format, args);

    private static string? NullIfBlank(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
