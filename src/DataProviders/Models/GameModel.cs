/*
 * Records one game between two hands: the scores, rating deltas and starting ratings, confirmation
 * from each side, and links to a chat post, tournament or external tournament. Players are reached
 * through PlayerHand1 and PlayerHand2 rather than by player ids.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Models
{
    [Table("Games")]
    public class GameModel
    {
        [Key]
        public int Id { get; set; }
        public int? ChatId { get; set; }
        public ChatModel? Chat { get; set; }
        public int? TelegramTopicId { get; set; }
        public int? TelegramMessageId { get; set; }
        /// <summary>
        /// The value is taken from the UTC clock when the object is built, so a new game gets a
        /// submit time without the caller setting one.
        /// </summary>
        public DateTime SubmitDate { get; set; } = DateTime.UtcNow;
        public int? Player1MessageId { get; set; }
        public int? Player2MessageId { get; set; }
        /// <summary>
        /// decimal(3, 1) keeps one decimal place and values up to 99.9, so half points such as 0.5
        /// or 1.5 fit.
        /// </summary>
        [Column(TypeName = "decimal(3, 1)")]
        public decimal Score1 { get; set; }
        [Column(TypeName = "decimal(3, 1)")]
        public decimal Score2 { get; set; }
        public DateTime? ConfirmDate { get; set; }
        public int RatingDelta1 { get; set; }
        public int RatingDelta2 { get; set; }
        public int StartRatingPlayer1 { get; set; }
        public int StartRatingPlayer2 { get; set; }
        public bool IsQualifying { get; set; }
        public bool IsQualifyingMultiplierApplied { get; set; }
        public bool IsConfirmed1 { get; set; }
        public bool IsConfirmed2 { get; set; }
        public int? ExternalTournamentId { get; set; }
        public int? TournamentId { get; set; }
        public short ReminderAttempts { get; set; }
        public int? DiscardedById { get; set; }
        public int PlayerHand1Id { get; set; }
        public int PlayerHand2Id { get; set; }
        /// <summary>
        /// The database computes this value; the mapping reads it back but does not write it on
        /// insert or update.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public bool IsValuable { get; set; }
        public HandModel PlayerHand1 { get; set; }
        public HandModel PlayerHand2 { get; set; }
        public ExternalTournamentModel? ExternalTournament { get; set; }
        public TournamentModel? Tournament { get; set; }
        public PlayerModel? DiscardedBy { get; set; }
        public override string ToString()
        {
            // This prints hand ids, not player ids, next to the two scores.
            return $"{Id}: {PlayerHand1Id} vs {PlayerHand2Id}, {Score1}:{Score2}";
        }
    }
}
