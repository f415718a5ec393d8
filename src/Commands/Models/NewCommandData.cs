/*
 * Holds one reported game: a temporary id, both hands and scores, each side's confirmation, and an
 * optional chat and topic.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ALDENO.Commands.Abstractions;
using ALDENO.DataProviders.Models;

namespace ALDENO.Commands.Models;

[Serializable]
public class NewCommandData : AbstractCommandModel
{
    public Guid TempGameId { get; set; }

    public HandModel? Hand1 { get; set; }

    public HandModel? Hand2 { get; set; }

    public decimal? Score1 { get; set; }

    public decimal? Score2 { get; set; }

    public bool IsConfirmed1 { get; set; }

    public bool IsConfirmed2 { get; set; }

    public long? ChatId { get; set; }
    
    public int? TopicId { get; set; }

    /// <summary>
    /// The confirmation flags, chat and topic are not needed for fullness; after a true result, the
    /// compiler treats both hands and both scores as non-null.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Hand1), nameof(Hand2), nameof(Score1), nameof(Score2))]
    public override bool IsFull()
    {
        return Command != null
               && Hand1 != null
               && Hand2 != null
               && Score1.HasValue
               && Score2.HasValue;
    }

    /// <summary>
    /// Null hands or scores print as empty text.
    /// </summary>
    public override string ToString()
    {
        return $"{Hand1} vs {Hand2}, {Score1}:{Score2}";
    }
}
