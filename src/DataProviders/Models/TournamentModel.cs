using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;
using ALDENO.Tournaments;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models
{
    /// <summary>
    /// The collections start empty rather than null, so a tournament loaded without Include shows
    /// no participants, matches, rounds or co-organizers instead of throwing.
    /// </summary>
    [Table("Tournaments")]
    public class TournamentModel
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }

        // DB column: enum Draft / Registration / Active / Finished / Cancelled
        [Column(TypeName = "enum('Draft','Registration','Active','Finished','Cancelled')")]
        public TournamentStatus Status { get; set; }

        /// <summary>Tournament type.  Stored as an enum in the DB.</summary>
        [Column(TypeName = "enum('RoundRobin','SingleElimination','Mixed','League','DoubleRoundRobin','ConsolationShort','ConsolationLong','ConsolationMixed')")]
        public TournamentType? TournamentType { get; set; }

        // MySQL DATETIME columns carry no timezone info, so DateTime is kept here.
        public DateTime? StartDate { get; set; }

        /// <summary>UTC offset (minutes) of the wall-clock time the organizer typed
        /// into <see cref="StartDate"/>.  Nullable.</summary>
        public short? StartDateUtcOffsetMinutes { get; set; }

        /// <summary>
        /// Unlike StartDate, this has no companion UTC offset column.
        /// </summary>
        public DateTime? RegistrationDeadline { get; set; }


        /// <summary>
        /// Free-form venue text; VenueId points into the venue library instead.
        /// </summary>
        public string? Place { get; set; }

        /// <summary>
        /// FK to the Venues library (null if free-form venue used).
        /// </summary>
        public int? VenueId { get; set; }
        public VenueModel? Venue { get; set; }

        /// <summary>FK to the bound Chat (null when the tournament has no chat).</summary>
        public int? ChatId { get; set; }

        /// <summary>Navigation property — null when ChatId is null.</summary>
        public ChatModel? Chat { get; set; }

        /// <summary>
        /// Kept apart from ChatId: this pair locates the announcement message, while ChatId is an
        /// int key to a Chat record.
        /// </summary>
        public int? AnnouncementMessageId { get; set; }
        public long? AnnouncementChatId { get; set; }
        /// <summary>
        /// Required key, but Organizer below stays null until it is loaded.
        /// </summary>
        public int OrganizerId { get; set; }
        public PlayerModel? Organizer { get; set; }
        public int? MinRating { get; set; }
        public int? MaxRating { get; set; }
        public bool OnlyRated { get; set; } = false;
        public bool OnlyChatMembers { get; set; } = false;

        /// <summary>Soft floor on participant count.</summary>
        public byte? MinParticipants { get; set; }

        /// <summary>Hard cap on participant count.</summary>
        public byte? MaxParticipants { get; set; }
        public string? EntryFeeNote { get; set; }
        public string? Recap { get; set; }

        // DB column: enum — instruct EF Core to map as the DB-level MySQL enum.
        [Column(TypeName = "enum('PlayersWithOrganizerConfirm','OrganizerOnly')")]
        public ResultInputMode ResultInputMode { get; set; }

        /// <summary>Opt-in for players to self-record scores.</summary>
        public bool AllowSelfScheduledScores { get; set; } = false;

        public byte? LongRounds { get; set; }

        /// <summary>Number of tables available for the tournament.</summary>
        public byte? TablesCount { get; set; }

        /// <summary>Opt-in automation for the call tracker.</summary>
        public bool AutoCallEnabled { get; set; } = false;

        /// <summary>When the "all games completed" notification was sent.</summary>
        public DateTime? AllCompletedNotifiedAt { get; set; }
        
        /// <summary>
        /// When the results were published.
        /// </summary>
        public DateTime? ResultsPublishedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }

        /// <summary>Version counter.</summary>
        public long Version { get; set; } = 0;

        /// <summary>
        /// Tournament plan, stored as a JSON column.
        /// </summary>
        public string? PlanJson { get; set; }

        /// <summary>
        /// Not mapped, so only PlanJson reaches the database.
        /// </summary>
        [NotMapped]
        public TournamentSchema? Plan
        {
            // Every get deserializes a new object, so changing a property of the result leaves
            // PlanJson unchanged; assign the edited object back to Plan to store it.
            get => PlanJson == null ? null : JsonSerializer.Deserialize<TournamentSchema>(PlanJson);
            set => PlanJson = value == null ? null : JsonSerializer.Serialize(value);
        }

        /// <summary>Tournament schema, stored as a JSON column.</summary>
        public string? SchemaJson { get; set; }

        /// <summary>
        /// Not mapped, so only SchemaJson reaches the database.
        /// </summary>
        [NotMapped]
        public TournamentSchema? Schema
        {
            // Same rule as Plan: each get returns a fresh copy, so edits persist only after
            // assigning it back.
            get => SchemaJson == null ? null : JsonSerializer.Deserialize<TournamentSchema>(SchemaJson);
            set => SchemaJson = value == null ? null : JsonSerializer.Serialize(value);
        }

        public bool IsOneDayFormat { get; set; } = true;

        /// <summary>
        /// Stored as byte, so the value must stay between 0 and 255.
        /// </summary>
        public byte SetsInMatch { get; set; } = 3;

        /// <summary>Walkover default score string.</summary>
        public string WalkoverScore { get; set; } = "11:0";

        /// <summary>Auto-no-show timeout in minutes.</summary>
        public byte NoShowTimeoutMinutes { get; set; } = 10;

        /// <summary>Tournament participants</summary>
        public List<TournamentParticipantModel> Participants { get; set; } = new();

        /// <summary>Tournament matches</summary>
        public List<TournamentMatchModel> Matches { get; set; } = new();

        /// <summary>Tournament rounds with per-round metadata (e.g. deadlines)</summary>
        public List<TournamentRoundModel> Rounds { get; set; } = new();

        // ── Co-organizers ─────────────────────────────────────────────────────
        public List<TournamentCoOrganizerModel> CoOrganizers { get; set; } = new();

        /// <summary>True for the organizer and for every co-organizer (loaded with the tournament).</summary>
        public bool IsManagedBy(int playerId) =>
            OrganizerId == playerId || CoOrganizers.Any(c => c.PlayerId == playerId);

        /// <summary>Distance in metres; not stored in DB.</summary>
        [NotMapped]
        public double? DistanceMeters { get; set; }
    }
}
