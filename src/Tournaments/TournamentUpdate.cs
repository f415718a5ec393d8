/*
 * Holds optional tournament field values in one immutable object; every property is nullable and
 * init-only, so a caller can supply any subset.
 */
namespace ALDENO.Tournaments;

using ALDENO.Types;

/// <summary>
/// Record equality compares property values, but CoOrganizers is compared by list reference, not by
/// its contents.
/// </summary>
public record TournamentUpdate
{
    public string? Name { get; init; }
    public string? Description { get; init; }
    public TournamentStatus? Status { get; init; }
    public byte? SetsInMatch { get; init; }
    public DateTime? StartDate { get; init; }
    /// <summary>
    /// A short holds whole minutes from -32768 to 32767.
    /// </summary>
    public short? StartDateUtcOffsetMinutes { get; init; }
    public DateTime? RegistrationDeadline { get; init; }
    public string? PlaceAddress { get; init; }
    public int? VenueId { get; init; }
    public int? MinRating { get; init; }
    public int? MaxRating { get; init; }
    public bool? OnlyRated { get; init; }
    public bool? OnlyChatMembers { get; init; }
    /// <summary>
    /// As bytes, the participant counts range from 0 to 255.
    /// </summary>
    public byte? MinParticipants { get; init; }
    public byte? MaxParticipants { get; init; }
    public string? EntryFeeNote { get; init; }
    public ResultInputMode? ResultInputMode { get; init; }
    public string? WalkoverScore { get; init; }
    public TournamentSchema? Plan { get; init; }
    public IReadOnlyList<CoOrganizerInput>? CoOrganizers { get; init; }
}
