/*
 * Carries the discard selection state: an optional external tournament, the initiator, a
 * TelegramIds value, and games keyed by integer with display text and a checked flag.
 */
using System;
using System.Collections.Generic;
using ALDENO.Commands.Abstractions;
using ALDENO.Types;

namespace ALDENO.Commands.Models;

[Serializable]
public class DiscardCommandData : AbstractCommandModel
{
    public int? ExternalTournamentId { get; set; }

    public long InitiatorId { get; set; }

    public TelegramIds OriginalIds { get; set; }

    public Dictionary<int, (string Message, bool IsChecked)> Games { get; set; } = new();
}
