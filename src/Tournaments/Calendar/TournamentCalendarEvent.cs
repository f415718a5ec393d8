namespace ALDENO.Tournaments.Calendar;

/// <summary>
/// Snapshot of one player's calendar entry, produced by TournamentCalendar.Build.
/// </summary>
public sealed record TournamentCalendarEvent
{
    /// <summary>Stable per-player event identity: tour-{tournamentId}-{playerId}@events.example.</summary>
    public required string Uid { get; init; }

    /// <summary>Tournament Version.</summary>
    public required long Sequence { get; init; }

    public required string Title { get; init; }

    /// <summary>Instant, DateTimeKind.Utc.</summary>
    public required DateTime StartUtc { get; init; }

    /// <summary>Instant, DateTimeKind.Utc.</summary>
    public required DateTime EndUtc { get; init; }

    /// <summary>Offset of the tournament start, in minutes, when known.</summary>
    public short? UtcOffsetMinutes { get; init; }

    /// <summary>Time zone of the venue, when known.</summary>
    public string? TimeZoneId { get; init; }

    /// <summary>Duration of the event in minutes.</summary>
    public required int DurationMinutes { get; init; }

    /// <summary>
    /// True only when the end came from the schema estimate, and false for the two-hour default.
    /// </summary>
    public required bool DurationCalculated { get; init; }

    /// <summary>How the end was reached, for the Description.</summary>
    public required string DurationNote { get; init; }

    /// <summary>
    /// Location is the single-line form of the place, and PlaceName and PlaceAddress hold its
    /// parts.
    /// </summary>
    public string? PlaceName { get; init; }

    public string? PlaceAddress { get; init; }

    public string? Location { get; init; }

    /// <summary>Venue coordinates (latitude, longitude), when the venue is mapped.</summary>
    public double? Latitude { get; init; }

    /// <summary>
    /// Taken from the X coordinate of the venue point, while Latitude comes from Y.
    /// </summary>
    public double? Longitude { get; init; }

    public required string Description { get; init; }

    public required string Url { get; init; }

    /// <summary>Url plus ?cal=1.</summary>
    public required string PhoneUrl { get; init; }

    public required string GoogleUrl { get; init; }

    public required string OutlookUrl { get; init; }

    /// <summary>
    /// The tournament's UpdatedAt, marked as UTC.
    /// </summary>
    public required DateTime LastModifiedUtc { get; init; }
}
