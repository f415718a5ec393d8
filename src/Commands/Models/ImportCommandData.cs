/*
 * Holds an import request's initiator and its tournament link.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Models;

[Serializable]
public class ImportCommandData : AbstractCommandModel
{
    public long InitiatorId { get; set; }

    public Uri? Uri { get; set; }

    /// <summary>
    /// Accepts only absolute URIs; a relative or malformed string returns false and leaves any
    /// earlier Uri unchanged.
    /// </summary>
    public bool TrySetUri(string url)
    {
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            Uri = uri;
            return true;
        }

        return false;
    }

    [MemberNotNullWhen(true, nameof(Uri))]
    public override bool IsFull()
    {
        return Command != null
               && Uri != null;
    }
}
