/*
 * Collects a location request: the initiator, the target chat and player, and coordinates held as
 * pending.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Models;

[Serializable]
public class LocationCommandData : AbstractCommandModel
{
    public long InitiatorId { get; set; }
    
    public int? ChatId { get; set; }

    public int? PlayerId { get; set; }

    public double? PendingLatitude { get; set; }

    public double? PendingLongitude { get; set; }

    /// <summary>
    /// Full when the base check passes and a chat id is set; the player and coordinates are
    /// optional.
    /// </summary>
    [MemberNotNullWhen(true, nameof(ChatId))]
    public override bool IsFull()
    {
        return base.IsFull() && ChatId.HasValue;
    }
}
