/*
 * Holds a match result submission, which is full only when the match id and both scores are set
 * along with Command.
 */
using System;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Models;

[Serializable]
public class TournamentSubmitCommandData : AbstractCommandModel
{
    public int? MatchId { get; set; }

    public decimal? Score1 { get; set; }

    public decimal? Score2 { get; set; }

    public override bool IsFull()
    {
        return Command != null
               && MatchId != null
               && Score1 != null
               && Score2 != null;
    }
}
