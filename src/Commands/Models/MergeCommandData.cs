/*
 * Describes a merge of two players: the chosen pair, which one is source and which destination,
 * and a per-field choice of whether to take the source value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Models;

[Serializable]
public class MergeCommandData : AbstractCommandModel
{
    public long InitiatorId { get; set; }

    public int PlayerId1 { get; set; }

    public int PlayerId2 { get; set; }

    public int SourcePlayerId { get; set; }

    public int DestinationPlayerId { get; set; }

    public Dictionary<string, bool> FieldTakeFromSource { get; set; } = new();

    /// <summary>
    /// Both ids must be non-zero and distinct, so merging player 5 into 5, or leaving an id at 0,
    /// is not full.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Command))]
    public override bool IsFull()
    {
        return base.IsFull()
               && PlayerId1 != 0
               && PlayerId2 != 0
               && PlayerId1 != PlayerId2;
    }
}
