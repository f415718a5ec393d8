/*
 * Holds a broadcast request: the message to send, an optional language, who started it, and
 * whether it was confirmed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Telegram.Bot.Types;
using ALDENO.Commands.Abstractions;
using ALDENO.Translations;

namespace ALDENO.Commands.Models;

[Serializable]
public class BroadcastCommandData : AbstractCommandModel
{
    public Message? Message { get; set; }

    public LanguageCode? LanguageCode { get; set; }
    
    public long InitiatorId { get; set; }

    public bool IsConfirmed { get; set; }

    /// <summary>
    /// Only Command and Message are required; LanguageCode and IsConfirmed do not affect fullness.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Message))]
    public override bool IsFull()
    {
        return Command != null
               && Message != null;
    }
}
