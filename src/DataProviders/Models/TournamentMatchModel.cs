using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models
{
    /// <summary>
    /// The value lists in the enum Column attributes define the column types, so a new BracketKind
    /// or TournamentMatchStatus member also needs its list and the column changed.
    /// </summary>
    [Table("TournamentMatches")]
    public class TournamentMatchModel
    {
        [Key]
        public int Id { get; set; }
        public int TournamentId { get; set; }
        public TournamentModel Tournament { get; set; }

        // Nullable — null means the slot is not filled.
        public int?                     Participant1Id { get; set; }
        /// <summary>
        /// Either side may be empty, so code reading a participant must handle null.
        /// </summary>
        public TournamentParticipantModel? Participant1 { get; set; }
        public int?                     Participant2Id { get; set; }
        public TournamentParticipantModel? Participant2 { get; set; }

        // Round number within the bracket.
        public int? Round { get; set; }

        // Advancement link: winner of this match feeds into NextMatchId.
        public int?           NextMatchId       { get; set; }
        /// <summary>
        /// Points at another row of this table; NextMatchSlot says which participant side the
        /// winner fills.
        /// </summary>
        public TournamentMatchModel? NextMatch  { get; set; }

        /// <summary>Which side of the next match this winner slides into.</summary>
        public byte?          NextMatchSlot     { get; set; }

        /// <summary>Where the loser of this match advances, if anywhere.</summary>
        public int?           LoserNextMatchId  { get; set; }
        public TournamentMatchModel? LoserNextMatch { get; set; }
        /// <summary>
        /// Only meaningful together with LoserNextMatchId; both stay null when the loser does not
        /// advance.
        /// </summary>
        public byte?          LoserNextMatchSlot { get; set; }

        // DB column: enum — instruct EF Core to map as the DB-level MySQL enum.
        [Column(TypeName = "enum('Upper','Lower','ThirdPlace','Final')")]
        public BracketKind Bracket { get; set; }
        public byte? PlaceAwarded { get; set; }

        public byte? TableNumber { get; set; }

        // DB column: enum — instruct EF Core to map as the DB-level MySQL enum.
        [Column(TypeName = "enum('Scheduled','Called','Active','InProgress','Completed','Walkover','Cancelled')")]
        public TournamentMatchStatus Status { get; set; }
        public byte? SetsToWin { get; set; }

        /// <summary>
        /// decimal(3, 1) holds one decimal place and at most two integer digits, e.g. 11.0 or 2.5;
        /// 100 or more does not fit.
        /// </summary>
        [Column(TypeName = "decimal(3, 1)")]
        public decimal? Score1 { get; set; }

        [Column(TypeName = "decimal(3, 1)")]
        public decimal? Score2 { get; set; }

        // Player who submitted the score (null until a result is reported).
        public int?         SubmittedById { get; set; }
        /// <summary>
        /// Set together with SubmitDate when a result is reported.
        /// </summary>
        public PlayerModel? SubmittedBy   { get; set; }

        // Player who confirmed the result.
        public int?         ConfirmedById { get; set; }
        /// <summary>
        /// Set together with ConfirmDate; a result can be submitted but not yet confirmed.
        /// </summary>
        public PlayerModel? ConfirmedBy   { get; set; }

        public DateTime? SubmitDate  { get; set; }
        public DateTime? ConfirmDate { get; set; }

        // Walkover flag and the participant who won by default.
        public bool IsWalkover { get; set; } = false;
        /// <summary>
        /// Only meaningful when IsWalkover is true.
        /// </summary>
        public int? WalkoverWinnerId { get; set; }
        public TournamentParticipantModel? WalkoverWinner { get; set; }

        // Linked Game record, if any.
        public int? GameId { get; set; }
        /// <summary>
        /// Null when no Game record has been linked.
        /// </summary>
        public GameModel? Game { get; set; }

        #region Call subsystem

        /// <summary>When this match was scheduled.</summary>
        public DateTime? ScheduledAt { get; set; }

        /// <summary>When this match was called.</summary>
        public DateTime? CalledAt { get; set; }

        /// <summary>When the match was started.</summary>
        public DateTime? StartedAt { get; set; }

        /// <summary>When the match ended.</summary>
        public DateTime? EndedAt { get; set; }

        /// <summary>Number of call attempts.</summary>
        public byte CallAttempts { get; set; } = 0;

        #endregion

    }
}
