/*
 * Records the initiator's id and a TelegramIds value for a forced confirmation.
 */
using System;
using ALDENO.Commands.Abstractions;
using ALDENO.Types;

namespace ALDENO.Commands.Models;

[Serializable]
public class ForceConfirmCommandData : AbstractCommandModel
{
    public long InitiatorId { get; set; }

    public TelegramIds OriginalIds { get; set; }
}
