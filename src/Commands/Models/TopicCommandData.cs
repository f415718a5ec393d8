/*
 * Carries the chat and initiator ids a topic command fills in.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Models
{
    [Serializable]
    public class TopicCommandData : AbstractCommandModel
    {
        public int? ChatId { get; set; }
        public long InitiatorId { get; set; }

        /// <summary>
        /// After IsFull returns true, the compiler treats ChatId as non-null.
        /// </summary>
        [MemberNotNullWhen(true, nameof(ChatId))]
        public override bool IsFull()
        {
            return base.IsFull() && ChatId.HasValue;
        }
    }
}
