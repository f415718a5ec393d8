/*
 * Holds the tournament to start and its table count; both must be set, along with Command, for
 * IsFull to pass.
 */
using System;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Models;

[Serializable]
public class TournamentStartCommandData : AbstractCommandModel
{
    public int? TournamentId { get; set; }

    public byte? TablesCount { get; set; }

    public override bool IsFull()
    {
        return Command != null
               && TournamentId != null
               && TablesCount != null;
    }
}
