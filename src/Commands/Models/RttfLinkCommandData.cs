/*
 * Holds a user's link request and the link text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Models;

[Serializable]
public class RttfLinkCommandData : AbstractCommandModel
{
    public long InitiatorId { get; set; }
    
    public string RttfLink { get; set; } = "";

    /// <summary>
    /// RttfLink starts as an empty string, so the check passes even for an empty link unless the
    /// value is set to null.
    /// </summary>
    [MemberNotNullWhen(true, nameof(RttfLink))]
    public override bool IsFull()
    {
        return Command != null 
               && RttfLink != null;
    }
}
