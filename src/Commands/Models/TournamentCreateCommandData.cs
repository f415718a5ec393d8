/*
 * Collects the settings for a new tournament.
 */
using System;
using ALDENO.Commands.Abstractions;
using ALDENO.Types;

namespace ALDENO.Commands.Models;

[Serializable]
public class TournamentCreateCommandData : AbstractCommandModel
{
    public string? Name { get; set; }

    public TournamentType? TournamentType { get; set; }

    public bool? IsOneDayFormat { get; set; }

    public byte? SetsInMatch { get; set; }
    
    public DateTime? StartDate { get; set; }

    public int? ChatId { get; set; }

    /// <summary>
    /// Name, type, one-day flag and sets per match are required; the start date and chat id may
    /// stay null.
    /// </summary>
    public override bool IsFull()
    {
        return Command != null
               && Name != null
               && TournamentType != null
               && IsOneDayFormat != null
               && SetsInMatch != null;
    }
}
