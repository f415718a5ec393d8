using NetTopologySuite.Geometries;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models
{
    [Table("PrivateMessages")]
    public class PrivateMessagesModel
    {
        [Key]
        public int Id { get; set; }
        public int SenderId { get; set; }
        /// <summary>
        /// Sender starts as null; unless set, the sender is taken from SenderId when the message
        /// is added.
        /// </summary>
        public PlayerModel Sender { get; set; }
        public int RecipientId { get; set; }
        public PlayerModel Recipient { get; set; }
        public string Content { get; set; } = string.Empty;
        public DateTime SentAt { get; set; }
        public bool IsRead { get; set; }
        public Point? Location { get; set; }

        /// <summary>
        /// Not stored and settable only inside this assembly, so it is meaningful only after code
        /// there fills it.
        /// </summary>
        [NotMapped]
        public bool IsLastMessage { get; internal set; }
    }
}
